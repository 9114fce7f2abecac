/*
 * Each frame, this poses a hand-crank model to match the GameManager targets. It mirrors the model
 * for the left hand, places the base under the elbow target and tilts it by abduction, then turns
 * and aims the forearm pivot toward the hand target. It also stretches the forearm to the
 * calibrated length, scrolls a belt texture, and pulses placement indicators chosen by
 * softwareState.
 */
using UnityEngine;
using Virtualis;

public class HandCrank : MonoBehaviour
{
    public GameObject handcrank_vertical;

    public Transform rotationPivot;
    public Transform distancePivot;
    public Transform elbowHeightPivot;
    public Transform elbowRotationPivot;
    public Transform baseRotationPivot;
    public Transform elbowGearRotationPivot;
    public Transform elbowLengthPivot;
    public Transform handPositionPivot;
    public Transform baseSupport;

    public Material beltMaterial;

    public float beltCoefficient = 0.9f;


    public GameObject elbowPositionFeedback;
    public Transform elbowPositionFeedbackEffect;

    public GameObject handPositionFeedback;
    public Transform handPositionFeedbackEffect;
    public bool alwaysVisible = false;

    void Start()
    {
        handcrank_vertical.SetActive(alwaysVisible);
    }

    void Update()
    {
        handcrank_vertical.SetActive(CalibrationManager.Instance.Calibrated || alwaysVisible);

        // A negative x scale on the parent mirrors the whole model for the left hand.
        handcrank_vertical.transform.parent.localScale = new Vector3(CalibrationManager.Instance.CalibratedHandSide == CalibrationManager.Side.Left ? -1 : 1, 1, 1);

        float yCorrection = -GameManager.RotationCorrection(Variables.ElbowAngle_Abduction, Variables.ElbowAngle_Rotation);
        // This uses the same abduction-scaled rotation as the elbow target, negated, plus a fixed
        // -10 degree offset.
        rotationPivot.localEulerAngles = new Vector3(0, yCorrection - 10, 0);

        distancePivot.position = new Vector3(GameManager.Instance.ElbowTargetPosition.x, 0, GameManager.Instance.ElbowTargetPosition.z);
        elbowHeightPivot.localPosition = new Vector3(0, GameManager.Instance.ElbowTargetPosition.y, 0);
        elbowHeightPivot.localEulerAngles = new Vector3(0, 0, Variables.ElbowAngle_Abduction - 90);

        elbowRotationPivot.localEulerAngles = new Vector3(-Variables.ForearmAngle, 0, 0);
        Vector3 wristDelta = (GameManager.Instance.GetHandTargetPosition(Variables.ForearmAngle) - elbowRotationPivot.position).normalized;
        Vector3 upperArmDirection = (GameManager.Instance.ElbowTargetPosition - CalibrationManager.Instance.CalibratedShoulderPosition).normalized;
        // The upper-arm direction is flipped for the left hand to match the mirrored parent scale.
        if (CalibrationManager.Instance.CalibratedHandSide == CalibrationManager.Side.Left) upperArmDirection *= -1;
        // The up hint is perpendicular to both the forearm and the upper arm, so the pivot points
        // at the hand target with its roll fixed by the upper-arm direction.
        elbowRotationPivot.LookAt(elbowRotationPivot.position + wristDelta, Vector3.Cross(wristDelta, upperArmDirection));

        elbowGearRotationPivot.localEulerAngles = new Vector3(Variables.ForearmAngle, 0, 0);

        // Forearm length 0.5 gives scale (0.5-0.33)/0.17 = 1; lengths of 0.33 or less collapse to
        // 0 instead of going negative.
        elbowLengthPivot.localScale = new Vector3(1, 1, Mathf.Max(0, (CalibrationManager.Instance.CalibratedForearmLength - 0.33f) / 0.17f));
        handPositionPivot.localPosition = new Vector3(0, 0, CalibrationManager.Instance.CalibratedForearmLength);

        // With coefficient 0.9, a forearm angle of 30 gives an offset of 0.9, so the belt appears
        // to move with the crank.
        beltMaterial.mainTextureOffset = new Vector2(0, (beltCoefficient * Variables.ForearmAngle / 30));
        // Pitch and roll are cleared so the base keeps only its yaw.
        baseRotationPivot.eulerAngles = new Vector3(0, baseRotationPivot.eulerAngles.y, 0);

        baseSupport.transform.position = new Vector3(baseSupport.transform.position.x, 0.05f, baseSupport.transform.position.z);

        //Feedbacks
        float feedbackValue = Time.time * 2 % 1;

        elbowPositionFeedback.SetActive(GameManager.Instance.softwareState >= GameManager.SoftwareState.ElbowPlacement || alwaysVisible);
        elbowPositionFeedbackEffect.gameObject.SetActive(GameManager.Instance.softwareState == GameManager.SoftwareState.ElbowPlacement || alwaysVisible);
        elbowPositionFeedbackEffect.localScale = Vector3.one * feedbackValue;

        handPositionFeedback.SetActive(GameManager.Instance.softwareState == GameManager.SoftwareState.HandPlacement || alwaysVisible);
        handPositionFeedbackEffect.gameObject.SetActive(GameManager.Instance.softwareState == GameManager.SoftwareState.HandPlacement || alwaysVisible);
        handPositionFeedbackEffect.localScale = new Vector3(1, feedbackValue, feedbackValue);
    }
}
