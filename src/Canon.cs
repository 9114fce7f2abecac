/*
 * Cannons that take turns firing at the castle. Every cannon adds itself to the shared static list
 * in Awake. lastCanonFired holds the index of the last cannon to fire, so GetCurrentCannon,
 * StartSparkles and FireRandomCanon all work on index lastCanonFired + 1, wrapped by the list
 * size. SortCanonLeftRightSequence reorders that list so the sides alternate. FireRandomCanon
 * advances the index, aims at a target from SelectRandomTarget, registers the shot with
 * CastleBuilder and stops every fuse effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Virtualis;
using Random = UnityEngine.Random;

public class Canon : MonoBehaviour
{
    public static List<Canon> canons = new();
    public static int      lastCanonFired = -1;
    public        GameObject canonBall;
    public        Transform  canonPoint;
    public        ParticleSystem canonParticleSystem;
    public        AudioSource audioSource_CannonWick;
    public        AudioSource audioSource_CannonFire;
    public        AudioSource audioSource_CannonReloaded;

    public bool left;
    
    private void Awake()
    {
        Random.InitState(DateTime.Now.Millisecond);
        canons.Add(this);
        // Pointing at the last entry makes the next shot wrap to index 0: (Count - 1 + 1) % Count.
        lastCanonFired = canons.Count - 1;
    }

    public static void SortCanonLeftRightSequence()
    {
        List<Canon> leftCanons = new List<Canon>();
        List<Canon> rightCanons = new List<Canon>();

        foreach (Canon canon in canons)
        {
            if(canon.left)
                leftCanons.Add(canon);
            else
                rightCanons.Add(canon);
        }

        int totalNumberOfCanons = canons.Count;

        // The larger side takes the even positions, e.g. three left and one right give L, R, L, L
        // once the right side runs out.
        bool startWithLeft = leftCanons.Count >= rightCanons.Count;

        canons.Clear();

        for (int i = 0; i < totalNumberOfCanons; i++)
        {
            bool even = i % 2 == 0;

            if (startWithLeft && even || !startWithLeft && !even)
            {
                if (leftCanons.Count <= 0 && rightCanons.Count > 0)
                {
                    canons.Add(rightCanons[0]);
                    rightCanons.RemoveAt(0);
                    continue;
                }
                else
                {
                    canons.Add(leftCanons[0]);
                    leftCanons.RemoveAt(0);
                    continue;
                }
            }
            else
            {
                if (rightCanons.Count <= 0 && leftCanons.Count > 0)
                {
                    canons.Add(leftCanons[0]);
                    leftCanons.RemoveAt(0);
                    continue;
                }
                canons.Add(rightCanons[0]);
                rightCanons.RemoveAt(0);
            }
        }
    }

    public static Canon GetCurrentCannon()
    {
        // The list must not be empty, because a zero Count makes the modulo throw.
        int index = (lastCanonFired + 1) % canons.Count;
        Canon cannon = canons[index];
        return cannon;
    }

    public static GameObject SelectRandomTarget()
    {
        List<GameObject> allTargets = GameObject.FindGameObjectsWithTag("Destructible").ToList();
        
        //Remove all GameObject under the ground : we do not want to target disapeared target
        List<GameObject> notUnderGroundAndMovingTargets = allTargets.FindAll(x => x.transform.position.y > 10);
        // Of the targets above height 10, keeps only those moving slower than 1 unit per second.
        notUnderGroundAndMovingTargets = notUnderGroundAndMovingTargets.FindAll(x => x.GetComponent<Rigidbody>().velocity.magnitude < 1f);
        // Every target selection starts CastleBuilder's delayed check on whether the castle should
        // be replaced.
        CastleBuilder.CheckForIntegrity();
        if (notUnderGroundAndMovingTargets.Count > 0)
        {
            notUnderGroundAndMovingTargets.Sort((x,y) => x.transform.position.y.CompareTo(y.transform.position.y));
            // After sorting by height, the pick falls in the 60–85% band; with 11 candidates the
            // index is 6 to 9, since Random.Range on ints excludes its upper bound.
            int minRange = Mathf.FloorToInt(0.60f * (notUnderGroundAndMovingTargets.Count - 1));
            int maxRange = Mathf.CeilToInt(0.85f * (notUnderGroundAndMovingTargets.Count - 1));
            return notUnderGroundAndMovingTargets[Random.Range(minRange,maxRange+ 1)];
        }

        if (allTargets.Count == 0)
            return null;
        
        allTargets.Sort((x,y) => x.transform.position.y.CompareTo(y.transform.position.y));
        // Fallback over every tagged object, picking from the highest 20%: with 6 objects the
        // index is 4 or 5.
        return allTargets[Random.Range(Mathf.FloorToInt(0.8f * (allTargets.Count - 1)),allTargets.Count)];
    }

    public static void FireRandomCanon()
    {
        lastCanonFired = (lastCanonFired + 1) % canons.Count;
        // A null target becomes Vector3.zero, which Fire turns into a straight-ahead shot.
        canons[lastCanonFired].Fire(SelectRandomTarget()?.transform.position ?? Vector3.zero);
        CastleBuilder.Instance.AddShot();
        foreach (Canon canon in canons)
        {
            canon.canonParticleSystem.Stop();
        }
    }

    public static void StartSparkles()
    {
        // This is the same cannon GetCurrentCannon returns, the one FireRandomCanon fires next.
        int index = (lastCanonFired + 1) % canons.Count;
        canons[index].canonParticleSystem.Play();
        canons[index].audioSource_CannonWick.Play();
        canons[index].audioSource_CannonReloaded.Play();
    }

    public void Fire()
    {
        Fire(canonPoint.position + canonPoint.forward);
    }

    public void Fire(Vector3 target)
    {
        if (target == Vector3.zero)
        {
            target = canonPoint.position + canonPoint.forward;
        }

        GameObject ball = Instantiate(canonBall);
        // Parented under the castle root, whose children _SpawnCastle destroys on respawn.
        ball.transform.SetParent(CastleBuilder.Instance.transform);
        ball.transform.position = canonPoint.position;

        Destroy(ball, 30f);

        Rigidbody rb = ball.GetComponent<Rigidbody>();

        Vector3 direction = (target - ball.transform.position).normalized;

        // VelocityChange ignores mass, giving the ball a speed of 100 toward the target.
        rb.AddForce(direction * 100f, ForceMode.VelocityChange);
        audioSource_CannonFire.pitch = Random.Range(0.9f, 1.8f);
        audioSource_CannonFire.Play();
        audioSource_CannonWick.Stop();
        canonParticleSystem.Stop();
    }
}
