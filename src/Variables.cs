/*
 * Exposes therapy settings as static properties stored as parameters through PatientManager.GPv3.
 * It reports the lowest and highest abduction, rotation and forearm angles asked during the
 * session as results. The component waits until communication is established, forces a first
 * report from the current values, then re-checks the extremes every 31 frames. The setters of the
 * angle properties also re-check at once.
 */
using System.Collections;
using UnityEngine;
using Virtualis;
using Virtualis.Device.Tracker;
using Virtualis.Tools;

public class Variables : Singleton<Variables>
{
    /// <summary>
    /// Each angle setter stores the value first and then updates the tracked extremes, so a new
    /// minimum or maximum is reported straight away.
    /// </summary>
    public static float ElbowAngle_Abduction { get => PatientManager.GPv3.TryGetParameter<float>("elbow_angle_abduction", 10); set { PatientManager.GPv3.TrySetParameter<float>("elbow_angle_abduction", value); CheckMinMaxAbduction(); } }
    public static float ElbowAngle_Rotation { get => PatientManager.GPv3.TryGetParameter<float>("elbow_angle_rotation", 75); set { PatientManager.GPv3.TrySetParameter<float>("elbow_angle_rotation", value); CheckMinMaxRotation(); } }
    public static float ForearmAngleMin { get => PatientManager.GPv3.TryGetParameter<float>("forearm_angle_min", 10); set { PatientManager.GPv3.TrySetParameter<float>("forearm_angle_min", value); CheckMinMaxAbsoluteForearmAngle(); } }
    public static float ForearmAngleMax { get => PatientManager.GPv3.TryGetParameter<float>("forearm_angle_max", 45); set { PatientManager.GPv3.TrySetParameter<float>("forearm_angle_max", value); CheckMinMaxAbsoluteForearmAngle(); } }
    public static bool StartAtMaximumAngle { get => PatientManager.GPv3.TryGetParameter<bool>("start_at_maximum_angle", false); set => PatientManager.GPv3.TrySetParameter<bool>("start_at_maximum_angle", value); }
    public static float SustainDuration { get => PatientManager.GPv3.TryGetParameter<float>("sustain_duration", 1); set => PatientManager.GPv3.TrySetParameter<float>("sustain_duration", value); }

    public static bool Tutorial { get => PatientManager.GPv3.TryGetParameter<bool>("tutorial", true); set => PatientManager.GPv3.TrySetParameter<bool>("tutorial", value); }
    public static bool ShowAnimals { get => PatientManager.GPv3.TryGetParameter<bool>("show_animals", false); set => PatientManager.GPv3.TrySetParameter<bool>("show_animals", value); }
    public static bool EnableFireworks { get => PatientManager.GPv3.TryGetParameter<bool>("enable_fireworks", false); set => PatientManager.GPv3.TrySetParameter<bool>("enable_fireworks", value); }
    public static bool PreviewSideRight { get => PatientManager.GPv3.TryGetParameter<bool>("preview_side_right", true); set => PatientManager.GPv3.TrySetParameter<bool>("preview_side_right", value); }

    private bool firstCheckPassed;

    private void Start()
    {
        StartCoroutine(WaitAndCheckAtStart());
    }

    /// <summary>
    /// Polls every half second. The forced checks then set each minimum and maximum to the current
    /// value, regardless of earlier state.
    /// </summary>
    private IEnumerator WaitAndCheckAtStart()
    {
        while (!PatientManager.Communication.CommunicationEtablished)
        {
            yield return new WaitForSeconds(.5f);
        }

        CheckMinMaxAbduction(true);
        CheckMinMaxRotation(true);
        CheckMinMaxAbsoluteForearmAngle(true);

        // Until this flag is set, Update does no periodic checks, though the setters still run
        // unforced checks.
        firstCheckPassed = true;
    }

    private int framesCounter = 30;
    private void Update()
    {
        if (firstCheckPassed)
        {
            // The counter starts at 30 and fires when it drops below 0, so the checks run once
            // every 31 frames before it resets.
            framesCounter--;
            if (framesCounter < 0)
            {
                framesCounter = 30;
                CheckMinMaxAbduction();
                CheckMinMaxRotation();
                CheckMinMaxAbsoluteForearmAngle();
            }
        }
    }

    /// <summary>
    /// These are static, so all instances share the same extremes. Before the forced pass,
    /// minAbduction is 0, so no positive value lowers it.
    /// </summary>
    private static float minAbduction = 0;
    private static float maxAbduction;
    private static void CheckMinMaxAbduction(bool force = false)
    {
        float elbow_angle_abduction = ElbowAngle_Abduction;

        // Example: forced at 10, both extremes become 10; later setting 5 reports a min of 5, and
        // setting 30 reports a max of 30.
        if (minAbduction > elbow_angle_abduction || force)   
        {
            minAbduction = elbow_angle_abduction;
            PatientManager.GPv3.TrySetResult<float>("asked_min_abduction", minAbduction);
        }
        if (maxAbduction < elbow_angle_abduction || force)   
        {
            maxAbduction = elbow_angle_abduction;
            PatientManager.GPv3.TrySetResult<float>("asked_max_abduction", maxAbduction);
        }
    }

    /// <summary>
    /// These stay at 0 until the forced pass, like the abduction extremes.
    /// </summary>
    private static float minRotation;
    private static float maxRotation;
    private static void CheckMinMaxRotation(bool force = false)
    {
        float elbow_angle_rotation = ElbowAngle_Rotation;

        if (minRotation > elbow_angle_rotation || force)    
        {
            minRotation = elbow_angle_rotation;
            PatientManager.GPv3.TrySetResult<float>("asked_min_rotation", minRotation);
        }
        if (maxRotation < elbow_angle_rotation || force)    
        {
            maxRotation = elbow_angle_rotation;
            PatientManager.GPv3.TrySetResult<float>("asked_max_rotation", maxRotation);
        }
    }

    private static float minAbsoluteForearmAngle;
    private static float maxAbsoluteForearmAngle;
    private static void CheckMinMaxAbsoluteForearmAngle(bool force = false)
    {
        // Ordering the pair first keeps the range valid when min is set above max: a min of 50 and
        // max of 20 are tracked as 20 to 50.
        float minForearmAngle = Mathf.Min(ForearmAngleMin, ForearmAngleMax);
        float maxForearmAngle = Mathf.Max(ForearmAngleMin, ForearmAngleMax);

        // The range only widens, so a narrower range later leaves the reported extremes unchanged.
        if (minAbsoluteForearmAngle > minForearmAngle || force)
        {
            minAbsoluteForearmAngle = minForearmAngle;
            PatientManager.GPv3.TrySetResult<float>("asked_min_angle", minAbsoluteForearmAngle);
        }
        if (maxAbsoluteForearmAngle < maxForearmAngle || force)
        {
            maxAbsoluteForearmAngle = maxForearmAngle;
            PatientManager.GPv3.TrySetResult<float>("asked_max_angle", maxAbsoluteForearmAngle);
        }
    }

    public static float ForearmAngle = 30;
    public static float ForearmAngleUnclamped = 30;
}
