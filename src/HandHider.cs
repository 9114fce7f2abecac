/*
 * Every timeBetweenCheck seconds, this shows one of two hand models. The normal model shows when
 * the transform is above the floor and its side matches the calibrated side, or nothing is
 * calibrated yet. The reverse model shows when it is above the floor on the other side. ForceHide
 * hides both.
 */
using UnityEngine;
using Virtualis;

public class HandHider : MonoBehaviour
{
    public float timeBetweenCheck = 1;

    public CalibrationManager.Side side;

    public GameObject model;
    public GameObject modelReverse;

    private float timeCheck = 0;
    private bool forceHide = false;
    public bool ForceHide
    {
        get { return forceHide; }
        // Zeroing the timer makes the next Update re-check, so the change shows within one frame.
        set { forceHide = value; timeCheck = 0; }
    }

    // Update is called once per frame
    void Update()
    {
        timeCheck -= Time.deltaTime;

        if (timeCheck < 0)
        {
            timeCheck = timeBetweenCheck;

            // A height at or below roughly zero hides both models.
            bool yCheck = transform.position.y > Mathf.Epsilon;
            bool sideCheck = CalibrationManager.Instance.Calibrated ? CalibrationManager.Instance.CalibratedHandSide != side : false;
            model.SetActive(yCheck && !sideCheck && !ForceHide);
            modelReverse.SetActive(yCheck && sideCheck && !ForceHide);
        }
    }
}
