/*
 * Chicken that walks along a generated Path, facing its direction of travel and pausing at random.
 * OnEnable restarts the walk at a random speed. Update advances along the path each frame and
 * regenerates it when it ends. When the countdown before a pause runs out, a coroutine stops the
 * walk for a random time and then picks a new speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Chicken : MonoBehaviour
{
    public Animator animator;
    public Path path;
    
    
    public float minSpeed = 1f;
    public float maxSpeed = 2f;
    
    public float maxDelay = 20f;
    
    public bool  followPath;
    public float minDelay;

    public float minTimeBeforePause = 30f;
    public float maxTimeBeforePause = 120f;

    public float minPauseTime = 0.5f;
    public float maxPauseTime = 10f;

    private bool wasWalking;
    private bool pauseWalk;
    
    private float timeBeforePause;

    private void OnEnable()
    {
        // Disabling the object stopped a pause's coroutine, so the walk starts again unpaused.
        pauseWalk = false;
        // Starts the base-layer animation at a random normalized time, so the chickens are out of
        // step.
        animator.Play(0, 0, Random.Range(0f, 1f));
        if (followPath && path != null)
        {
            // Placed below ground until the next path computation in Update sets its position.
            transform.position = new Vector3(0f, -10f, 0f);
            path.GeneratePath(true);
            animator.SetBool("Walking", true);
            path.speedMultiplier = Random.Range(minSpeed, maxSpeed);
            animator.SetFloat("SpeedMultiplier", path.speedMultiplier);
            wasWalking = true;
            timeBeforePause = Random.Range(minTimeBeforePause, maxTimeBeforePause);
        }
    }

    private void Update()
    {
        if (followPath && path != null)
        {
            if(!pauseWalk)
            {
                timeBeforePause -= Time.deltaTime;
                
                // The countdown runs only while walking; at 0 or below, the walk pauses.
                if (timeBeforePause > 0f)
                {
                    if (!wasWalking)
                    {
                        animator.SetBool("Walking", true);
                        wasWalking = true;
                    }
                    
                    Path.ComputeState state = path.Compute(Time.deltaTime, out Vector3 pos, out Vector3 direction);

                    switch (state)
                    {
                        case Path.ComputeState.NoSpline:
                        case Path.ComputeState.Ended:
                            // A finished or missing spline is replaced, and movement resumes on
                            // the next frame.
                            path.GeneratePath(true);
                            break;

                        case Path.ComputeState.Compute:
                            transform.position = pos;
                            transform.LookAt(pos + direction);
                            break;
                    }    
                }
                else
                {
                    pauseWalk = true;
                    timeBeforePause = Random.Range(minTimeBeforePause, maxTimeBeforePause);
                    // The next interval is picked now, so it counts down only after the pause
                    // ends.
                    StartCoroutine(PauseWalk(Random.Range(minPauseTime, maxPauseTime)));
                }
            }
            else if(wasWalking)
            {
                animator.SetBool("Walking", false);
                wasWalking = false;
            }
        }
    }

    private IEnumerator PauseWalk(float duration)
    {
        pauseWalk = true;
        yield return new WaitForSeconds(duration);
        // Each pause ends with a new random speed for both the path and the animation.
        path.speedMultiplier = Random.Range(minSpeed, maxSpeed);
        animator.SetFloat("SpeedMultiplier", path.speedMultiplier);
        pauseWalk = false;
    }
}
