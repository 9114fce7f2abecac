/*
 * While CastleBuilder allows firing, runs time at timeScale and fires a random cannon every
 * timeBetwennTwoBullets seconds of scaled time. When firing stops, it records how many shots that
 * round took and recomputes the average over all rounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Debug_CastleDestructionAnalyser : MonoBehaviour
{
    public float timeBetwennTwoBullets = 5;
    public float timeScale = 1;

    private float _elapsedTime = 0;

    private int _bulletsCount;
    private float _bulletsCountAverage;
    private List<int> _bulletsCountList = new List<int>();

	// Update is called once per frame
	void Update ()
    {
        Time.timeScale = CastleBuilder.Instance.FireAllowed() ? timeScale : 1;

        if (CastleBuilder.Instance.FireAllowed ())
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime >= timeBetwennTwoBullets)
            {
                // Subtracting the interval instead of zeroing it carries frame overshoot into the
                // next shot; at most one shot fires per frame.
                _elapsedTime -= timeBetwennTwoBullets;
                Canon.FireRandomCanon ();
                _bulletsCount++;
            }
        }
        else
        {
            // Rounds with no shots are not recorded.
            if (_bulletsCount > 0)
            {
                _bulletsCountList.Add(_bulletsCount);
                _bulletsCountAverage = (float)_bulletsCountList.Average();
                _bulletsCount = 0;
            }
            _elapsedTime = 0;
        }
	}
}
