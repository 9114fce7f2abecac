/*
 * Singleton that measures and keeps the patient's arm calibration. One Calibration call recenters
 * tracking, reads the hand and elbow trackers from ControllerManager and picks the calibrated
 * side. It then estimates the shoulder, either from a clicked controller's tip or by extending the
 * hand-to-elbow line up to a height taken from the headset camera. From that shoulder it rebuilds
 * a straight-down elbow and hand pose and stores a vertical elbow correction. Finally it sets
 * Calibrated, runs the callback and reports the side. Other components read the results through
 * the internal properties, which keep their defaults until Calibration has run.
 */
using System;
using UnityEngine;
using Virtualis;
using Virtualis.Tools;

/// <summary>
/// Class CalibrationManager, used to store all the parameters that can be calibrated.
/// </summary>
public class CalibrationManager : Singleton<CalibrationManager>
{
    /// <summary>
    /// Constant ratio to convert eyes distance to shoulder distance.
    /// </summary>
    [SerializeField]
    private const float eyesShoulderRatioDistance = 0.124f;

    public enum Side
    {
        Left = 0,
        Right = 1,
    }

    #region Read Only Properties

    internal Transform CalibratedHandTrackerTransform { get; private set; } = null;

    internal Transform CalibratedElbowTrackerTransform { get; private set; } = null;

    internal float CalibratedArmLength { get; private set; } = 0f;

    internal float CalibratedForearmLength { get; private set; } = 0f;

    internal Vector3 CalibratedHandPosition { get; private set; } = Vector3.zero;

    internal Vector3 CalibratedElbowPosition { get; private set; } = Vector3.zero;

    /// <summary>
    /// Vertical offset between the raw and the rebuilt elbow, expressed in the elbow tracker's
    /// local space.
    /// </summary>
    internal Vector3 ElbowCorrection { get; private set; } = Vector3.zero;

    internal Vector3 CalibratedShoulderPosition { get; private set; } = Vector3.zero;

    internal Side CalibratedHandSide { get; private set; } = Side.Left;

    /// <summary>
    /// Stays false until Calibration has computed every other property.
    /// </summary>
    internal bool Calibrated { get; private set; } = false;

    #endregion


    #region Methods

    /// <summary>
    /// Execute the calibration. Compute all calibration parameters and force hand tracking to
    /// one side depending on calibration hand.
    /// </summary>
    /// <param name="callback">Action to execute after having compute all calibration parameters</param>
    /// <param name="clickingController">If clicking controller reference given, compute shoulder position with controller tip position</param>
    public void Calibration(Action callback, Transform clickingController = null)
    {
        //Recenter controllers
        SteamVR_Recenter.Instance.Recenter();

        //Get Hand and Elbow position after recenter
        CalibratedElbowTrackerTransform = ControllerManager.Instance.ElbowTransform;
        CalibratedHandTrackerTransform = ControllerManager.Instance.GetHandTracker();

        //Determine the calibrated side
        Debug.Assert(Camera.main != null, "MainCamera is not defined");
        // Compares world x only: an elbow tracker to the right of the camera's x gives Right, and
        // an equal or smaller x gives Left.
        CalibratedHandSide = CalibratedElbowTrackerTransform.position.x > Camera.main.transform.position.x ? Side.Right : Side.Left;

        if (clickingController == null)
        {
            // Without a clicking controller, any forced controller side is cleared.
            ControllerManager.Instance.ResetForceControllerSide();
        }

        //Compute hand / shoulder position / arm length
        CalibratedHandPosition = ControllerManager.Instance.HandPosition;
        CalibratedElbowPosition = ControllerManager.Instance.ElbowPositionNoCalibration;
        // Estimated shoulder height is 0.876 of the camera height, e.g. a camera at 1.60 gives
        // about 1.40.
        float shoulderHeight = Camera.main.transform.position.y * 0.876f;
        if (clickingController != null)
        {
            clickingController.GetComponent<HandHider>().ForceHide = true;
            // The tip is offset along the controller's forward and up axes; the x component of
            // controllerTipOffset is not used.
            Vector3 offset = clickingController.forward * ControllerManager.Instance.controllerTipOffset.z +
                             clickingController.up * ControllerManager.Instance.controllerTipOffset.y;
            CalibratedShoulderPosition = clickingController.position + offset;
            Debug.Log($"Precise Shoulder | Click position : {clickingController.position} | Tip position : {clickingController.position + offset} | final value : {CalibratedShoulderPosition}");
        }
        else
        {

            // Walks along the hand-to-elbow direction until y reaches shoulderHeight, e.g. hand y
            // 0.9 and dir.y 0.5 give multiplier (1.4 - 0.9) / 0.5 = 1.
            Vector3 dir = (CalibratedElbowPosition - CalibratedHandPosition).normalized;
            float multiplier = (shoulderHeight - CalibratedHandPosition.y) / dir.y;
            CalibratedShoulderPosition = CalibratedHandPosition + dir * multiplier;
            // Only x is kept from that projection; height is forced to shoulderHeight and depth is
            // taken from the elbow.
            CalibratedShoulderPosition = new Vector3(CalibratedShoulderPosition.x, shoulderHeight, CalibratedElbowPosition.z);
            // The added vector has zero y and z, so this moves the shoulder 0.1 along x toward the
            // camera, e.g. x 0.3 with the camera at 0 becomes 0.2.
            CalibratedShoulderPosition += (new Vector3(Camera.main.transform.position.x,
                    CalibratedShoulderPosition.y, 
                    CalibratedShoulderPosition.z) - CalibratedShoulderPosition).normalized * 
                0.1f;
        }

        // Both lengths are half the hand-to-shoulder distance, e.g. 0.6 gives 0.3 each.
        CalibratedArmLength = 0.5f * Vector3.Distance(CalibratedHandPosition, CalibratedShoulderPosition);
        CalibratedForearmLength = 0.5f * Vector3.Distance(CalibratedHandPosition, CalibratedShoulderPosition);

        // Rebuilds a straight-down arm: with lengths of 0.3, the elbow sits 0.3 below the shoulder
        // and the hand 0.7 below it, including the extra 0.1.
        CalibratedElbowPosition = CalibratedShoulderPosition + Vector3.down * CalibratedArmLength;
        CalibratedHandPosition = CalibratedShoulderPosition + Vector3.down * (CalibratedArmLength + CalibratedForearmLength + 0.1f);

        ElbowCorrection = Vector3.up * (ControllerManager.Instance.ElbowPositionNoCalibration - CalibratedElbowPosition).y;
        // Converts the world-space vertical offset into the elbow tracker's local space, using the
        // tracker's current orientation.
        ElbowCorrection = ControllerManager.Instance.ElbowTransform.InverseTransformVector(ElbowCorrection);

        // Set before the callback, so the code it runs already sees a finished calibration.
        Calibrated = true;
        callback();
        PatientManager.Communication.OnPlay.Invoke();

        PatientManager.GPv3.TrySetResult<object>("calibration_side", CalibratedHandSide == Side.Left ? "left" : "right");

        Variables.PreviewSideRight = CalibratedHandSide == Side.Right;
    }

    #endregion
}
