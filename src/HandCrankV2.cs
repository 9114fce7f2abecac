/*
 * This is a second hand-crank model that stays parked 10 units below the origin until calibration
 * exists, because Update does nothing before that. Start measures segment lengths from the model's
 * own local offsets. After calibration, each frame mirrors the model for the left hand, places it
 * under the elbow target, tilts it by abduction, turns the forearm by ForearmAngle, and stretches
 * the middle segment to the calibrated forearm length.
 */
using UnityEngine;
using Virtualis;

public class HandCrankV2 : MonoBehaviour
{
    [Header("Base")]
    public Transform groundBase;

    public Transform heightBase;

    public Transform elbowHolder;

    [Header("Forearm")]
    public Transform forearmBase;
    public Transform forearmMiddle;
    public Transform handle;
    
    [Header("Feedbacks")]
    public bool alwaysVisible = false;

    public Transform elbowIndicator;
    public Transform elbowIndicatorEffect;

    public Transform handleIndicator;
    public Transform handleIndicatorEffect;
    

    [Header("Visual Effects")]
    public Transform gearReverse;
    public Material beltMaterial;
    public float beltCoefficient = 0.4f;

    private float forearmBaseLength;
    private float handleLength;
    private float middleLength;

    void Start()
    {
        transform.position = Vector3.up * -10;

        forearmBaseLength = Mathf.Abs(forearmMiddle.localPosition.z);
        // This is the gap between the handle and the middle segment, used as the unit length for
        // stretching the middle.
        middleLength = Mathf.Abs(handle.localPosition.z) - Mathf.Abs(forearmMiddle.localPosition.z);
        handleLength = Mathf.Abs(handleIndicator.localPosition.z);
    }

    void Update()
    {
        if (CalibrationManager.Instance.Calibrated)
        {
            //Upper base
            Vector3 elbowTargetPosition = GameManager.Instance.ElbowTargetPosition;
            float mod = CalibrationManager.Instance.CalibratedHandSide == CalibrationManager.Side.Right ? 1 : -1;
            transform.localScale = new Vector3(mod, 1,1);
            // The yaw uses the abduction-scaled rotation from GameManager, flipped with the mirror
            // sign.
            transform.SetLocalPositionAndRotation(new Vector3(elbowTargetPosition.x, 0, elbowTargetPosition.z), Quaternion.Euler(0, -GameManager.RotationCorrection(Variables.ElbowAngle_Abduction, Variables.ElbowAngle_Rotation) * mod, 0));
            
            //Lower base
            elbowHolder.SetLocalPositionAndRotation(new Vector3(0, elbowTargetPosition.y, 0), Quaternion.Euler(0, 0, Variables.ElbowAngle_Abduction - 90));

            //Forearm
            forearmBase.localRotation = Quaternion.Euler(new Vector3(-Variables.ForearmAngle, 0, 0));

            // With base 0.1, handle 0.05, middle 0.2 and forearm 0.45, the scale is
            // (0.45-0.15)/0.2 = 1.5. Forearms shorter than base plus handle give 0.
            float middleScale = Mathf.Max(0, CalibrationManager.Instance.CalibratedForearmLength - (handleLength + forearmBaseLength)) / middleLength;
            forearmMiddle.localScale = new Vector3(1, 1, middleScale);
            // The handle is placed so that the handle plus its indicator offset end at the
            // calibrated forearm length.
            handle.localPosition = new Vector3(0, 0, CalibrationManager.Instance.CalibratedForearmLength - handleLength);

            //Height and groundBase
            heightBase.position = forearmBase.position;
            // The ground base sits on the floor directly below the forearm pivot.
            groundBase.position = new Vector3(forearmBase.position.x, 0, forearmBase.position.z);

            //Visual Effects
            beltMaterial.mainTextureOffset = new Vector2(0, (beltCoefficient * Variables.ForearmAngle / 30));
            gearReverse.localRotation = Quaternion.Euler(new Vector3(Variables.ForearmAngle, 0, 0));

            //Feedbacks
            float feedbackValue = Time.time % 1;
            elbowIndicator.gameObject.SetActive(GameManager.Instance.softwareState >= GameManager.SoftwareState.ElbowPlacement || alwaysVisible);
            elbowIndicatorEffect.localScale = Vector3.one * feedbackValue;

            handleIndicator.gameObject.SetActive(GameManager.Instance.softwareState == GameManager.SoftwareState.HandPlacement || alwaysVisible);
            handleIndicatorEffect.localScale = new Vector3(1, feedbackValue, feedbackValue);
        }

    }
}
