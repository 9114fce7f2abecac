/*
 * Each frame, when calibrated, this builds an elbow target from the calibrated shoulder, elbow and
 * arm length plus the configured abduction and rotation, and a hand target by swinging the forearm
 * around that upper-arm direction. Two hysteresis gates compare the tracked elbow and hand against
 * these targets. While both gates hold, the signed forearm angle drives a ToMin, HoldMin, ToMax,
 * HoldMax cycle that raises the reached, sustain and sustained events and reports extremes and
 * repetitions through TrySetResult. softwareState is derived afterwards and read by the crank
 * models. The event helpers pick min or max events from handDirection, so they must run before
 * handDirection advances.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Virtualis;
using Virtualis.Device.Tracker;

public class GameManager : Singleton<GameManager>
{

    public GameObject animals;



    public Hysteresis<float> CorrectElbowAngle = new(10, 20, 180);
    public Hysteresis<float> CorrectHandAngle = new(10, 360, 180);

    internal SoftwareState softwareState;
    internal HandDirection handDirection = HandDirection.ToMin;

    internal float sustainElapsedTime;

    private int movementRepetitions;

    /// <summary>
    /// Even values are moving states and odd values are holding states; Update relies on this to
    /// drop a hold back to its moving state by subtracting one.
    /// </summary>
    public enum HandDirection
    {
        ToMin = 0,
        HoldMin = 1,
        ToMax = 2,
        HoldMax = 3
    }
    /// <summary>
    /// Order matters: HandCrank and HandCrankV2 compare with &gt;= ElbowPlacement, so later states
    /// count as past elbow placement.
    /// </summary>
    public enum SoftwareState
    {
        CalibrationNeeded,
        ElbowPlacement,
        HandPlacement,
        HandMovement,
        LimitationSet
    }

    /// <summary>
    /// Scales rotation by abduction/45, clamped to 0..1: abduction 22.5 and rotation 40 give 20,
    /// abduction 90 gives the full 40, and abduction at or below 0 gives 0.
    /// </summary>
    public static float RotationCorrection(float abduction, float rotation)
    {
        return (Mathf.Clamp01(abduction / 45) * rotation);
    }

    /// <summary>
    /// Swings the calibrated elbow around the shoulder, first by abduction about the forward axis
    /// and then by the corrected rotation about the up axis. Both signs flip between left and
    /// right. The result is then placed at CalibratedArmLength from the shoulder along that
    /// direction, whatever the calibrated elbow distance was.
    /// </summary>
    internal Vector3 ElbowTargetPosition
    {
        get
        {
            int mod = Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Left ? -1 : 1;
            int rotationMod = Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Left ? 1 : -1;
            float abductionAngle = Variables.ElbowAngle_Abduction * mod;
            float rotation = RotationCorrection(Variables.ElbowAngle_Abduction, Variables.ElbowAngle_Rotation) * rotationMod;
            Vector3 rotatedPoint = RotatePointAroundAxisWithPivot(Singleton<CalibrationManager>.Instance.CalibratedElbowPosition, abductionAngle, Vector3.forward, Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition);
            Vector3 rotatedPoint2 = RotatePointAroundAxisWithPivot(rotatedPoint, rotation, Vector3.up, Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition);
            Vector3 direction = (rotatedPoint2 - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition).normalized;
            return Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition + direction * Singleton<CalibrationManager>.Instance.CalibratedArmLength;
        }
    }

    /// <summary>
    /// Returns the hand target one forearm length from the elbow target. The forearm direction is
    /// perpendicular to the upper arm and to world up, flipped for the left hand. It is then turned
    /// by angle around the upper arm, negated for the right hand.
    /// </summary>
    public Vector3 GetHandTargetPosition(float angle)
    {
        Vector3 elbowDirection = (ElbowTargetPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition).normalized;
        Vector3 forearmRotationAxis = Vector3.forward;
        // When the upper arm is almost vertical, the cross product with up degenerates, so the
        // forward axis is kept instead.
        if (Math.Abs(elbowDirection.y) < 0.999f)
        {
            forearmRotationAxis = Vector3.Cross(elbowDirection, Vector3.up).normalized;
            if (Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Left) forearmRotationAxis *= -1;
        }
        if (angle != 0)
        {
            float modAngle = Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Left ? angle : -angle;
            // A zero pivot is used because a direction vector is being rotated, not a point.
            forearmRotationAxis = RotatePointAroundAxisWithPivot(forearmRotationAxis, modAngle, elbowDirection, Vector3.zero).normalized;
        }


        return (ElbowTargetPosition + forearmRotationAxis * Singleton<CalibrationManager>.Instance.CalibratedForearmLength);
    }

    internal Vector3 HandTargetPosition => GetHandTargetPosition(Variables.ForearmAngle);

    [Serializable]
    public class Events
    {
        [Header("Global events")]
        public UnityEvent OnCalibrated = new();
        public UnityEvent OnValidPosition = new();
        public UnityEvent OnInvalidPosition = new();
        public UnityEvent OnTargetValueReached = new();
        public UnityEvent<float> OnSustain = new();
        public UnityEvent OnTargetValueSustained = new();

        [Header("Events for min angle")]
        public UnityEvent OnMinValueReached = new();
        public UnityEvent<float> OnMinValueSustain = new();
        public UnityEvent OnMinValueSustained = new();

        [Header("Events for max angle")]
        public UnityEvent OnMaxValueReached = new();
        public UnityEvent<float> OnMaxValueSustain = new();
        public UnityEvent OnMaxValueSustained = new();

    }
    /// <summary>
    /// Start replaces this instance before adding its listeners.
    /// </summary>
    public Events events = new();

    /// <summary>
    /// Sentinels of ±999 make the first measured value always replace them.
    /// </summary>
    private float minAngleReached = 999f;
    private float maxAngleReached = -999f;
    private float minSettedAngleReached = 999f;
    private float maxSettedAngleReached = -999f;

    /// <summary>
    /// These track the configured abduction and rotation at each completed hold, not tracked
    /// values.
    /// </summary>
    private float minSettedAbductionReached = 999f;
    private float maxSettedAbductionReached = -999f;

    private float minSettedAbductionRotationReached = 999f;
    private float maxSettedAbductionRotationReached = -999f;

    private void Start()
    {
        Canon.SortCanonLeftRightSequence();
        Debug.Log("GameManager starting...");
        TrackerManager.Instance.trackersRequired = 1;
        PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            // Starting at the maximum means the first goal is the minimum, and vice versa.
            handDirection = Variables.StartAtMaximumAngle ? HandDirection.ToMin : HandDirection.ToMax;
        });

        events = new Events();
        // Completing a minimum hold fires a cannon; completing a maximum hold starts sparkles.
        // Both then update the reported configured extremes.
        events.OnMinValueSustained.AddListener(() =>
        {
            Canon.FireRandomCanon();
            CheckReachedMinMax(false);
        });
        events.OnMaxValueSustained.AddListener(() =>
        {
            Canon.StartSparkles();
            CheckReachedMinMax(true);
        });

        Canon.StartSparkles();

        Debug.Log("GameManager started correctly");
    }

    /// <summary>
    /// The min forearm setting is recorded only after min holds and the max only after max holds.
    /// The abduction and rotation extremes update after either kind.
    /// </summary>
    private void CheckReachedMinMax(bool max)
    {
        if (minSettedAngleReached > Variables.ForearmAngleMin && !max)
        {
            minSettedAngleReached = Variables.ForearmAngleMin;
            PatientManager.GPv3.TrySetResult("setted_min_angle_reached", minSettedAngleReached);
        }
        if (maxSettedAngleReached < Variables.ForearmAngleMax && max)
        {
            maxSettedAngleReached = Variables.ForearmAngleMax;
            PatientManager.GPv3.TrySetResult("setted_max_angle_reached", maxSettedAngleReached);
        }

        if (minSettedAbductionReached > Variables.ElbowAngle_Abduction)
        {
            minSettedAbductionReached = Variables.ElbowAngle_Abduction;
            PatientManager.GPv3.TrySetResult("setted_min_abduction_reached", minSettedAbductionReached);
        }

        if (maxSettedAbductionReached < Variables.ElbowAngle_Abduction)
        {
            maxSettedAbductionReached = Variables.ElbowAngle_Abduction;
            PatientManager.GPv3.TrySetResult("setted_max_abduction_reached", maxSettedAbductionReached);
        }

        if (minSettedAbductionRotationReached > Variables.ElbowAngle_Rotation)
        {
            minSettedAbductionRotationReached = Variables.ElbowAngle_Rotation;
            PatientManager.GPv3.TrySetResult("setted_min_rotation_reached", minSettedAbductionRotationReached);
        }

        if (maxSettedAbductionRotationReached < Variables.ElbowAngle_Rotation)
        {
            maxSettedAbductionRotationReached = Variables.ElbowAngle_Rotation;
            PatientManager.GPv3.TrySetResult("setted_max_rotation_reached", maxSettedAbductionRotationReached);
        }
    }

    private void Update()
    {
        if (Variables.ShowAnimals != animals.activeSelf)
        {
            animals.SetActive(Variables.ShowAnimals);
        }

        // This snapshot is taken before the gates update, so the valid or invalid events at the
        // end fire only on a change.
        bool oldPositionCorrect = CorrectElbowAngle.IsTrue && CorrectHandAngle.IsTrue;
        if (Singleton<CalibrationManager>.Instance.Calibrated)
        {
            // Calculate correct elbow position
            Vector3 elbowInterceptionPoint = ElbowTargetPosition;
            Vector3 elbowDirection = elbowInterceptionPoint - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition;

            Vector3 targetHandForward = Vector3.ProjectOnPlane(HandTargetPosition - elbowInterceptionPoint, elbowDirection);
            Vector3 trackedHandForward = Vector3.ProjectOnPlane(Singleton<ControllerManager>.Instance.HandPosition - elbowInterceptionPoint, elbowDirection);

            CorrectElbowAngle.Value = Vector3.Angle(ElbowTargetPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition, Singleton<ControllerManager>.Instance.ElbowPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition);
            CorrectHandAngle.Value = Vector3.Angle(targetHandForward, trackedHandForward);

            // Losing the elbow resets the hand gate to a fresh hysteresis, so the hand has to
            // qualify again once the elbow is back.
            if (!CorrectElbowAngle.IsTrue)
            {
                CorrectHandAngle = new Hysteresis<float>(10, 360, 180);
            }

            if (CorrectElbowAngle.IsTrue && CorrectHandAngle.IsTrue)
            {
                //Calculate move
                Vector3 projectedHandTarget0 = Vector3.ProjectOnPlane(GetHandTargetPosition(0) - elbowInterceptionPoint, elbowDirection);
                // The signed angle, around the upper arm, from the tracked hand to the hand target
                // at angle 0 is the patient's forearm angle; it is negated for the left hand so
                // both sides share one sign convention.
                float targetAngle = Vector3.SignedAngle(trackedHandForward, projectedHandTarget0, elbowDirection);
                if (Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Left) targetAngle *= -1;

                if (minAngleReached > targetAngle)
                {
                    minAngleReached = targetAngle;
                    // The patient extremes are reported rounded, while the stored values stay
                    // unrounded for later comparisons.
                    PatientManager.GPv3.TrySetResult("patient_min_angle_reached", Mathf.Round(minAngleReached));
                }
                if (maxAngleReached < targetAngle)
                {
                    maxAngleReached = targetAngle;
                    PatientManager.GPv3.TrySetResult("patient_max_angle_reached", Mathf.Round(maxAngleReached));
                }

                // There is a 5-degree tolerance: with ForearmAngleMin -30, any angle at or below
                // -25 counts as at the minimum. The max zone works the same way from
                // ForearmAngleMax - 5.
                if ((targetAngle <= Variables.ForearmAngleMin + 5))
                {
                    // ValueReached runs while the direction is still ToMin, so it raises the min
                    // events, and only then does the hold begin. In the same frame, the HoldMin
                    // branch starts accumulating.
                    if (handDirection == HandDirection.ToMin)
                    {
                        ValueReached();
                        handDirection = HandDirection.HoldMin;
                    }
                    if (handDirection == HandDirection.HoldMin)
                    {
                        Sustain();
                        // A zero or negative SustainDuration completes the hold on the first
                        // frame.
                        if (sustainElapsedTime >= Variables.SustainDuration || Variables.SustainDuration <= 0)
                        {
                            ValueSustained();
                            handDirection = HandDirection.ToMax;
                        }
                    }
                }
                else if (targetAngle >= Variables.ForearmAngleMax - 5)
                {
                    if (handDirection == HandDirection.ToMax)
                    {
                        ValueReached();
                        handDirection = HandDirection.HoldMax;
                    }
                    if (handDirection == HandDirection.HoldMax)
                    {
                        Sustain();
                        if (sustainElapsedTime >= Variables.SustainDuration || Variables.SustainDuration <= 0)
                        {
                            ValueSustained();
                            handDirection = HandDirection.ToMin;
                        }
                    }
                }
                else
                {
                    // Leaving both zones cancels any hold in progress, for example HoldMax (3)
                    // becomes ToMax (2), so the target has to be reached again.
                    sustainElapsedTime = 0;
                    if ((int)handDirection % 2 == 1)
                    {
                        handDirection = handDirection - 1;
                    }
                }


                // The displayed angle stays within the configured range, while the unclamped copy
                // keeps the raw measurement.
                Variables.ForearmAngle = Mathf.Clamp(targetAngle, Variables.ForearmAngleMin, Variables.ForearmAngleMax);
                Variables.ForearmAngleUnclamped = targetAngle;
            }
            else
            {
                // Without a valid position, the displayed angle moves at 50 degrees per second: up
                // while the direction is ToMin or HoldMin, down otherwise, clamped to the range.
                // At 60 fps that is about 0.83 degrees per frame.
                float modifier = handDirection <= HandDirection.HoldMin ? 1 : -1;
                float delta = modifier * Time.deltaTime * 50;
                Variables.ForearmAngle = Mathf.Clamp(Variables.ForearmAngle + delta, Variables.ForearmAngleMin, Variables.ForearmAngleMax);
                Variables.ForearmAngleUnclamped = Variables.ForearmAngle + delta;
                sustainElapsedTime = 0;
                if ((int)handDirection % 2 == 1)
                {
                    handDirection = handDirection - 1;
                }
            }
        }

        // States are checked in priority order, so a missing calibration hides the elbow and hand
        // problems and a bad elbow hides a bad hand.
        if (!Singleton<CalibrationManager>.Instance.Calibrated)
        {
            softwareState = SoftwareState.CalibrationNeeded;
        }
        else if (!CorrectElbowAngle.IsTrue)
        {
            softwareState = SoftwareState.ElbowPlacement;
        }
        else if (!CorrectHandAngle.IsTrue)
        {
            softwareState = SoftwareState.HandPlacement;
        }
        else
        {
            softwareState = SoftwareState.HandMovement;
        }

        if (oldPositionCorrect != (CorrectElbowAngle.IsTrue && CorrectHandAngle.IsTrue))
        {
            if (CorrectElbowAngle.IsTrue && CorrectHandAngle.IsTrue)
            {
                events.OnValidPosition.Invoke();
            }
            else
            {
                events.OnInvalidPosition.Invoke();
            }
        }
    }

    /// <summary>
    /// OnCalibrated is raised from the callback handed to CalibrationManager, not right away.
    /// </summary>
    internal void Calibrate()
    {
        Singleton<UIManager>.Instance.calibrationPanel.SetActive(false);
        Singleton<CalibrationManager>.Instance.Calibration(() =>
        {
            events.OnCalibrated.Invoke();
        });
    }

    /// <summary>
    /// Same as Calibrate, but passes the controller that triggered it to CalibrationManager.
    /// </summary>
    internal void CalibratePrecise(Transform clickingController = null)
    {
        Singleton<UIManager>.Instance.calibrationPanel.SetActive(false);
        Singleton<CalibrationManager>.Instance.Calibration(() =>
        {
            events.OnCalibrated.Invoke();
        }, clickingController);
    }

    internal Vector3 RotatePointAroundAxisWithPivot(Vector3 point, float rotationAngle, Vector3 rotationAxis, Vector3 pivot)
    {
        Quaternion rotation = Quaternion.AngleAxis(rotationAngle, rotationAxis);

        // This shifts the point so the pivot is at the origin, rotates it, then shifts it back.
        return rotation * (point - pivot) + pivot;
    }

    private void ValueReached()
    {
        // The sustain timer restarts so a new hold starts counting from zero.
        sustainElapsedTime = 0;
        // ToMin and HoldMin belong to the minimum; this must run before handDirection moves on.
        if (handDirection <= HandDirection.HoldMin)
        {
            events.OnMinValueReached.Invoke();
        }
        else
        {
            events.OnMaxValueReached.Invoke();
        }
        events.OnTargetValueReached.Invoke();
    }
    private void Sustain()
    {
        sustainElapsedTime += Time.deltaTime;

        // The fraction is elapsed over duration: 0.5 s into a 2 s hold gives 0.25. It can go
        // slightly above 1 on the completing frame, and it is 1 when no duration is set, so there
        // is no division by zero.
        float percentage = Variables.SustainDuration > 0 ? sustainElapsedTime / Variables.SustainDuration : 1;
        if (handDirection <= HandDirection.HoldMin)
        {
            events.OnMinValueSustain.Invoke(percentage);
        }
        else
        {
            events.OnMaxValueSustain.Invoke(percentage);
        }
        events.OnSustain.Invoke(percentage);
    }
    private void ValueSustained()
    {
        sustainElapsedTime = 0;
        if (handDirection <= HandDirection.HoldMin)
        {
            events.OnMinValueSustained.Invoke();
        }
        else
        {
            events.OnMaxValueSustained.Invoke();
        }
        events.OnTargetValueSustained.Invoke();

        // Each completed hold counts as one repetition, so a full min-to-max-to-min cycle adds
        // two.
        movementRepetitions++;
        PatientManager.GPv3.TrySetResult("repetitions", movementRepetitions);
    }

    public void QuitApp()
    {
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        // Parameters and results are pushed once more when the application exits.
        PatientManager.Communication.UpdateAllParameters();
        PatientManager.Communication.UpdateAllResults();
    }
}
