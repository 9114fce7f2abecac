/*
 * Singleton that builds, shrinks and rebuilds a random castle under its own transform.
 * _SpawnCastle shrinks the root along animationCurve, destroys every child and recolors the shared
 * materials. It then instantiates a front wall, two towers and a dungeon, and grows the root back
 * while all scene rigidbodies are held kinematic. CheckForIntegrity, started by Canon on each
 * target selection, decides after a delay whether the castle counts as destroyed; if so, it
 * reports this, plays fireworks and spawns a new castle. FireAllowed is true only once a castle
 * exists and no rebuild is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Virtualis;
using Random = UnityEngine.Random;

public class CastleBuilder : Singleton<CastleBuilder>
{
    #region Serialized Fields

    public Material                    flagMaterial;
    public Material                    brick0Material;
    public Material                    brick1Material;
    public Material                    brickBottomMaterial;
    public Material			           brickRoofMaterial;
    public AnimationCurve               animationCurve;

    public List<GameObject>            frontWallPrefabs  = new List<GameObject>();
    public List<GameObject>            towerPrefabs      = new List<GameObject>();
    public List<GameObject>            dungeonPrefabs    = new List<GameObject>();
    public List<Color>                 flagColors        = new List<Color>();
    public List<Color>                 brick0Colors      = new List<Color>();
    public List<Color>                 brick1Colors      = new List<Color>();
    public List<Color>                 brickBottomColors = new List<Color>();
    public List<Color>                 brickRoofColors   = new List<Color>();
    #endregion

    #region Private Fields

    private bool                       _spawning;
    private bool                       _spawned;
    /// <summary>
    /// Shared count of destroyed castles, sent to PatientManager after each increment.
    /// </summary>
    public  static int                 destroyedCastleCount;
    #endregion

    /// <summary>
    /// Shots since the last destroyed castle, raised by AddShot and reset in _CheckForIntegrity.
    /// </summary>
    private int numberOfShot;
    
    private void Start()
    {
        // The first castle appears at full size, with no shrink or grow animation.
        StartCoroutine(_SpawnCastle(true));
    }

    private void Update()
    {
        
    }
    
    public static void SpawnCastle()
    {
        if (!Singleton<CastleBuilder>.Instance._spawning)
        {
            // Raised before the coroutine starts, so another call in the same frame is ignored.
            Singleton<CastleBuilder>.Instance._spawning = true;
            Singleton<CastleBuilder>.Instance.StartCoroutine(Singleton<CastleBuilder>.Instance._SpawnCastle());
        }
    }
    
   private IEnumerator _SpawnCastle(bool skipFirstAnimation = false)
    {
        float minScale = 0.01f;
        _spawning        = true;
        float duration      = 1f;
        float time          = 0f;
        
        
        if (!skipFirstAnimation)
        {

            while (time < duration)
            {
                time += Time.deltaTime;

                // The curve is evaluated from 1 down to 0, and scale is 0.01 plus the curve value
                // times 0.99, e.g. a curve value of 0.5 gives 0.505.
                transform.localScale = Vector3.one * (minScale + animationCurve.Evaluate(1f - (time / duration)) * (1f - minScale));
                yield return new WaitForEndOfFrame();
            }
        }

        transform.localScale = Vector3.one * minScale;

        yield return new WaitForEndOfFrame();
        
        //Destroy all previously spawned castle
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Iterates backward because each DestroyImmediate removes a child at once; removing
            // them now also keeps old pieces out of the FindObjectsOfType call below.
            DestroyImmediate(transform.GetChild(i).gameObject);
        }

        yield return new WaitForSecondsRealtime(1.5f);
        
        if (flagMaterial)
        {
            flagMaterial.color = flagColors[Random.Range(0, flagColors.Count)];
        }
        
        // One index picks a matching color from all four brick lists, so each list must be at
        // least as long as brick0Colors.
        int bricksColorIndex = Random.Range(0, brick0Colors.Count);

        brick0Material.color = brick0Colors[bricksColorIndex];
        brick1Material.color = brick1Colors[bricksColorIndex];
        brickBottomMaterial.color = brickBottomColors[bricksColorIndex];
        brickRoofMaterial.color = brickRoofColors[bricksColorIndex];

        GameObject frontWall = frontWallPrefabs[Random.Range(0, frontWallPrefabs.Count)];
        GameObject tower     = towerPrefabs[Random.Range(0, towerPrefabs.Count)];
        GameObject dungeon   = dungeonPrefabs[Random.Range(0, dungeonPrefabs.Count)];
        
        // In root local space, the wall sits at z -20 between towers at x -14 and 14, and the
        // dungeon sits at z -5.
        GameObject inFrontWall = GameObject.Instantiate(frontWall);
        inFrontWall.transform.SetParent(transform);
        inFrontWall.transform.localPosition = new Vector3(0f, 0f, -20f);
        inFrontWall.transform.localScale    = Vector3.one;
        GameObject leftTower   = GameObject.Instantiate(tower);
        leftTower.transform.SetParent(transform);
        leftTower.transform.localPosition = new Vector3(-14, 0f, -20f);
        leftTower.transform.localScale    = Vector3.one;
        GameObject rightTower  = GameObject.Instantiate(tower);
        rightTower.transform.SetParent(transform);
        rightTower.transform.localPosition = new Vector3(14, 0f, -20f);
        rightTower.transform.localScale    = Vector3.one;
        
        GameObject inDungeon   = GameObject.Instantiate(dungeon);
        inDungeon.transform.SetParent(transform);
        inDungeon.transform.localPosition = new Vector3(0, 0f, -5f);
        inDungeon.transform.localScale    = Vector3.one;
        
        // Collects every Rigidbody in the scene, not only the castle's, and freezes them while the
        // root scales.
        Rigidbody[] rigidbodies = FindObjectsOfType<Rigidbody>();
        foreach (Rigidbody allRigidbody in rigidbodies)
        {
            allRigidbody.isKinematic = true;
        }

        if (!skipFirstAnimation)
        {
            time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;

                transform.localScale = Vector3.one * (minScale + animationCurve.Evaluate((time / duration)) * (1f - minScale));
                yield return new WaitForEndOfFrame();
            }
        }
        
        // The root ends at full scale even if the last curve step fell short.
        transform.localScale = Vector3.one;
        
        yield return new WaitForEndOfFrame();
        foreach (Rigidbody allRigidbody in rigidbodies)
        {
            try
            {
                // Objects destroyed during the animation compare equal to null and are skipped.
                if (allRigidbody != null)
                {
                    allRigidbody.isKinematic = false;
                    // Sleep keeps the rebuilt pieces at rest until something hits them.
                    allRigidbody.Sleep();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Catched : " + e.Message);
            }
        }
        
        _spawning = false;
        _spawned  = true;
    }
   
   public static void CheckForIntegrity()
   {
       Singleton<CastleBuilder>.Instance.StartCoroutine(Singleton<CastleBuilder>.Instance._CheckForIntegrity());
   }
   
   private IEnumerator _CheckForIntegrity()
   {
       // Checked both before and after the wait, since a rebuild may start during the 3 seconds.
       if (_spawning)
           yield break;
       
       yield return new WaitForSeconds(3);
       
       if (_spawning)
           yield break;

       List<GameObject> allTargets = GameObject.FindGameObjectsWithTag("Destructible").ToList();

        //Remove all GameObject under the ground : we do not want to target disapeared target
        List<GameObject> aboveGroundTargets = allTargets.FindAll(x => x.transform.position.y > 10);
        
        // The castle stands only while more than 10 resting targets stay above height 10 and fewer
        // than 10 shots were counted: 12 such targets after 4 shots keeps it, but after 10 shots
        // it is replaced.
        if(aboveGroundTargets.FindAll(x => x.GetComponent<Rigidbody>().velocity.magnitude < 1f).Count > 10 && numberOfShot < 10)
            yield break;
        
        numberOfShot = 0;
        //Below some targets, destroy the all castle.
        destroyedCastleCount++;
        
        PatientManager.GPv3.TrySetResult("destroyed_castles", destroyedCastleCount);
        
        Fireworks.Instance.PlayVictorySound();
        Fireworks.Instance.LaunchFirework();
        
        // Does nothing if a rebuild is already running.
        SpawnCastle();
    }

   public void AddShot()
   {
       numberOfShot++;
   }
   
   public bool FireAllowed()
   {
       return !_spawning && _spawned;
   }
}
