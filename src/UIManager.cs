/*
 * Drives the practitioner calibration screen. Each frame it colours and fills the tracker and
 * controller counts, enables calibration once enough trackers are found, and shows the message for
 * the current software state. It also keeps the preview arm and the calibration panels matched to
 * the chosen side. Start opens the panel, then waits for headset movement before recentering. The
 * fast or precise calibration layout is rebuilt only when precision support or the side changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Virtualis;
using Virtualis.Tools;
using Virtualis.Device.Tracker;

public class UIManager : Singleton<UIManager>
{

    public GameObject calibrationPanel;
    public Text calibrationPanel_trackers;
    public Text calibrationPanel_trackers_precise;
    public Text calibrationPanel_controllers;
    public Text calibrationPanel_controllers_precise;
    public Button calibrationPanel_button;
    public GameObject messagePanel;
    public Text messagePanel_text;

    public PreviewManager previewManager;

    [Space]
    public GameObject fastCalibrationHeader;
    public GameObject fastCalibrationContent;
    public GameObject fastLeftCalibrationImage;
    public GameObject fastRightCalibrationImage;

    [Space]
    public GameObject preciseCalibrationHeader;
    public GameObject preciseCalibrationContent;
    public GameObject preciseLeftCalibrationImage;
    public GameObject preciseRightCalibrationImage;

    [Space]
    public GameObject warningAngleRotation;

    /// <summary>
    /// These cache the last applied state and are compared each frame, so RefreshCalibrationUI runs
    /// only on a change. Both start false.
    /// </summary>
    private bool preciseCalibration;
    private bool isRight;
    
    IEnumerator Start()
    {
        // Opening the panel pauses the patient session and asks for recalibration. The refresh
        // after it then draws the fast, left layout from the initial cached flags.
        OpenCalibrationPanel();
        RefreshCalibrationUI();

        // Keeps waiting while the main camera sits exactly at 0 on both X and Z; once either axis
        // moves, the view is recentered.
        yield return new WaitWhile(() => Camera.main.transform.localPosition.x == 0 && Camera.main.transform.localPosition.z == 0);
        SteamVR_Recenter.Instance.Recenter();
    }

    void Update()
    {
        // The label is orange below the required tracker count and blue once it is met; the
        // precise label below repeats the same count.
        calibrationPanel_trackers.color = TrackerManager.Count < TrackerManager.Instance.trackersRequired ? new Color(236f / 255, 100f / 255, 26f / 255) : new Color(31f / 255, 164f / 255, 222f / 255);
        calibrationPanel_trackers.text = PatientManager.GPv3.GetTranslation("calibrationPanel_trackers", TrackerManager.Count, TrackerManager.Instance.trackersRequired);

        calibrationPanel_trackers_precise.color = TrackerManager.Count < TrackerManager.Instance.trackersRequired ? new Color(236f / 255, 100f / 255, 26f / 255) : new Color(31f / 255, 164f / 255, 222f / 255);
        calibrationPanel_trackers_precise.text = PatientManager.GPv3.GetTranslation("calibrationPanel_trackers", TrackerManager.Count, TrackerManager.Instance.trackersRequired);

        int connectedControllers = ControllerManager.Instance.GetNumberOfControllersConnected();

        // The fast layout needs one controller and the precise layout two, so the same count is
        // judged against different targets.
        calibrationPanel_controllers.color = connectedControllers < 1 ? new Color(236f / 255, 100f / 255, 26f / 255) : new Color(31f / 255, 164f / 255, 222f / 255);
        calibrationPanel_controllers.text = PatientManager.GPv3.GetTranslation("calibrationPanel_controllers", connectedControllers, 1);

        calibrationPanel_controllers_precise.color = connectedControllers < 2 ? new Color(236f / 255, 100f / 255, 26f / 255) : new Color(31f / 255, 164f / 255, 222f / 255);
        calibrationPanel_controllers_precise.text = PatientManager.GPv3.GetTranslation("calibrationPanel_controllers", connectedControllers, 2);

        // Calibration depends only on trackers; controller counts only change the label colours.
        calibrationPanel_button.interactable = TrackerManager.Count >= TrackerManager.Instance.trackersRequired;


        // The message panel is hidden only once the state reaches LimitationSet.
        messagePanel.SetActive(GameManager.Instance.softwareState != GameManager.SoftwareState.LimitationSet);
        messagePanel_text.text = GetMessageKey();

        // The preview follows the stored side each frame, so ChangeArm and SetArm only need to
        // change the parameter.
        previewManager.left = !Variables.PreviewSideRight;

        bool preciseCalibrationNow = ControllerManager.Instance.PreciseCalibrationPossible();
        // Example: switching from right to left sets isRight false and rebuilds once; later frames
        // compare equal and skip the rebuild.
        if (preciseCalibrationNow != preciseCalibration || isRight != Variables.PreviewSideRight)
        {
            isRight = Variables.PreviewSideRight;
            preciseCalibration = preciseCalibrationNow;
            RefreshCalibrationUI();
        }

        // Warns when the configured forearm range goes below -15 or above 90 degrees.
        warningAngleRotation.SetActive(Variables.ForearmAngleMin < -15 || Variables.ForearmAngleMax > 90);
    }

    public void OpenCalibrationPanel()
    {
        PatientManager.Communication.OnPause.Invoke();
        ControllerManager.Instance.AskRecalibration();

        calibrationPanel.SetActive(true);
    }

    public void Calibrate()
    {
        calibrationPanel.SetActive(false);

        GameManager.Instance.Calibrate();
    }

    /// <summary>
    /// Returns translated message text, not a key. States and hand directions without a case yield
    /// an empty string.
    /// </summary>
    private string GetMessageKey()
    {
        switch (GameManager.Instance.softwareState)
        {
            case GameManager.SoftwareState.CalibrationNeeded:
                return PatientManager.GPv3.GetTranslation("pratitioner_calibration");
            case GameManager.SoftwareState.ElbowPlacement:
                return PatientManager.GPv3.GetTranslation("pratitioner_elbowPlacement");
            case GameManager.SoftwareState.HandPlacement:
                return PatientManager.GPv3.GetTranslation("pratitioner_handPlacement");
            case GameManager.SoftwareState.HandMovement:
                switch (GameManager.Instance.handDirection)
                {
                    case GameManager.HandDirection.ToMin:
                        // The ZZZ placeholder is filled with the high or low wording, chosen by
                        // whether abduction is above 45 degrees.
                        return PatientManager.GPv3.GetTranslation("pratitioner_handMovement_toMinMax").Replace("ZZZ", PatientManager.GPv3.GetTranslation(Variables.ElbowAngle_Abduction > 45 ? "high_toMin" : "low_toMin"));
                    case GameManager.HandDirection.HoldMin:
                        return PatientManager.GPv3.GetTranslation("pratitioner_handMovement_holdMin");
                    case GameManager.HandDirection.ToMax:
                        return PatientManager.GPv3.GetTranslation("pratitioner_handMovement_toMinMax").Replace("ZZZ", PatientManager.GPv3.GetTranslation(Variables.ElbowAngle_Abduction > 45 ? "high_toMax" : "low_toMax"));
                    case GameManager.HandDirection.HoldMax:
                        return PatientManager.GPv3.GetTranslation("pratitioner_handMovement_holdMax");
                }
                break;
            default:
                break;
        }

        return "";
    }

    public void ChangeArm()
    {
        Variables.PreviewSideRight = !Variables.PreviewSideRight;
    }

    public void SetArm(bool right)
    {
        Variables.PreviewSideRight = right;
    }

    /// <summary>
    /// Exactly one of the fast and precise groups is active, and within it only the image for the
    /// current side.
    /// </summary>
    private void RefreshCalibrationUI()
    {
        fastCalibrationHeader.SetActive(!preciseCalibration);
        fastCalibrationContent.SetActive(!preciseCalibration);
        fastLeftCalibrationImage.SetActive(!preciseCalibration && !isRight);
        fastRightCalibrationImage.SetActive(!preciseCalibration && isRight);

        preciseCalibrationHeader.SetActive(preciseCalibration);
        preciseCalibrationContent.SetActive(preciseCalibration);
        preciseLeftCalibrationImage.SetActive(preciseCalibration && !isRight);
        preciseRightCalibrationImage.SetActive(preciseCalibration && isRight);
    }
}
