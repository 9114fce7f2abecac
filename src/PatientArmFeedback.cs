using UnityEngine;
using Valve.VR;
using Virtualis;

public class PatientArmFeedback : MonoBehaviour
{
    /// <summary>
    /// The shortcuts used to Debug in the project
    /// </summary>
    public SteamVR_Action_Boolean debugAction;

    [Space]
    public Transform debug_shoulder;
    public Transform debug_elbow, debug_hand;

    [Space]
    public Transform debug_elbowtracker;
    public Transform debug_handtracker;

    /// <summary>
    /// is the debug mode active ?
    /// </summary>
    private bool debug = false;

    /// <summary>
    /// Toggle the debug mode and place the debug markers
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            debug = !debug;
        }

        if (Singleton<CalibrationManager>.Instance.Calibrated)
        {
            debug_shoulder.gameObject.SetActive(debug);
            // The shoulder marker sits at the calibrated shoulder.
            debug_shoulder.position = Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition; // latéral du bras en fonction de la position de l'épaule reconstituée (pour visualisation)

            // Placement du coude à partir de l'épaule et en prenant en compte la longueur du bras du patient
            debug_elbow.gameObject.SetActive(debug);
            Vector3 directionElbow = (Singleton<ControllerManager>.Instance.ElbowPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition).normalized;
            // The elbow marker keeps the tracker's direction from the shoulder but sits at the
            // calibrated arm length, showing how far the tracker is from the model.
            debug_elbow.position = Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition + directionElbow * Singleton<CalibrationManager>.Instance.CalibratedArmLength;
            debug_elbowtracker.gameObject.SetActive(debug);
            debug_elbowtracker.position = Singleton<ControllerManager>.Instance.ElbowPosition;

            // Placement de la main à partir du coude et en prenant en compte la longueur de l'avant bras du patient
            debug_hand.gameObject.SetActive(debug);
            Vector3 directionHand = (Singleton<ControllerManager>.Instance.HandPosition - Singleton<ControllerManager>.Instance.ElbowPosition).normalized;
            // The hand marker likewise sits at forearm length along the elbow-to-hand direction.
            debug_hand.position = Singleton<ControllerManager>.Instance.ElbowPosition + directionHand * Singleton<CalibrationManager>.Instance.CalibratedForearmLength;
            debug_handtracker.gameObject.SetActive(debug);
            debug_handtracker.position = Singleton<ControllerManager>.Instance.HandPosition;
        }
    }

    private Color _handColor = Color.red;

    /// <summary>
    /// Set the hand feedback color matching the user's state
    /// </summary>
    public void SetHandFeedbackColor(int index)
    {
        // Only -1, 0 and 1 change the colour. Any other index keeps the previous one.
        if (index == -1) _handColor = Color.red; // red in case ON_APPROACH_TO_MIN or ON_APPROACH_TO_MAX
        if (index == 0) _handColor = Color.blue; // blue in case ON_MIN
        if (index == 1) _handColor = Color.green; // green in case ON_MAX
    }
}
