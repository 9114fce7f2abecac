/*
 * Keeps the two SteamVR controller objects shown only while their devices are connected, and
 * during calibration lets the user press the action on whichever controller is held higher. That
 * press makes the other controller the active hand and starts precise calibration from the raised
 * controller's transform. Hand and elbow transforms come from CalibrationManager once it reports
 * calibrated. Before that, the hand is the lowest tracker and the elbow is the highest, and the
 * hand falls back to a controller's centre transform when no hand tracker applies.
 * forceControllerSide is set in Update and cleared by ResetForceControllerSide, and it decides
 * which controller HandTransform returns; AskRecalibration reopens the picking branch in Update.
 */
using UnityEngine;
using Valve.VR;
using Virtualis;
using Virtualis.Device.Tracker;

public class ControllerManager : Singleton<ControllerManager>
{
	/// <summary>
	/// None means no side has been picked, so HandTransform chooses by which controller is active.
	/// </summary>
	private enum HandSide
	{
		None = 0,
		Left = 1,
		Right = 2
	}

	[Space]
	public SteamVR_Action_Boolean action;
	public bool isHandATracker;

	[Header("Left")]
	[SerializeField] private SteamVR_Behaviour_Pose leftControllerBehaviour;
	[SerializeField] private Transform leftHandControllerTransform;
	[SerializeField] private Transform leftHandCenterTransform;
	[SerializeField] private GameObject leftHandModel;

	[Header("Right")]
	[SerializeField] public SteamVR_Behaviour_Pose rightControllerBehaviour;
	[SerializeField] private Transform rightHandControllerTransform;
	[SerializeField] private Transform rightHandCenterTransform;
	[SerializeField] private GameObject rightHandModel;

	public Vector3 controllerTipOffset = new Vector3(0f, -0.076f, 0.04f);

	private HandSide forceControllerSide;
	/// <summary>
	/// Set by AskRecalibration and cleared when a side is picked; it keeps the picking branch
	/// running even while CalibrationManager already reports calibrated.
	/// </summary>
	private bool _askRecalibration;
	/// <summary>
	/// Cached connection state for each side; both start false, so the first Update that sees a
	/// connected device activates its transform.
	/// </summary>
	private bool leftActive;
	private bool rightActive;

	private void Update()
	{
		// Flipping the cache only when it disagrees with the device means SetActive runs once per
		// connect or disconnect, not every frame.
		if (leftActive != leftControllerBehaviour.poseAction.GetDeviceIsConnected(leftControllerBehaviour.inputSource))
		{
			leftActive = !leftActive;
			leftHandControllerTransform.gameObject.SetActive(leftActive);
		}
		if (rightActive != rightControllerBehaviour.poseAction.GetDeviceIsConnected(rightControllerBehaviour.inputSource))
		{
			rightActive = !rightActive;
			rightHandControllerTransform.gameObject.SetActive(rightActive);
		}

		if (!Singleton<CalibrationManager>.Instance.Calibrated || _askRecalibration)
		{
			// A side is picked only when both controllers are connected and at least the required
			// number of trackers are present.
			if (leftActive && rightActive && TrackerManager.Count >= PersistentSingleton<TrackerManager>.Instance.trackersRequired)
			{
				// Example: left at y 1.5, right at y 0.9, action pressed on the left, so the right
				// becomes the forced side, the left model is hidden and the raised left controller
				// is passed to CalibratePrecise.
				if (action.GetState(SteamVR_Input_Sources.LeftHand) && leftHandControllerTransform.position.y > rightHandControllerTransform.position.y)
				{
					forceControllerSide = HandSide.Right;
					_askRecalibration = false;
					leftHandModel.SetActive(false);
					rightHandModel.SetActive(true);
					Singleton<GameManager>.Instance.CalibratePrecise(leftHandControllerTransform);
				}
				// The mirror case. The strict height comparisons exclude each other, so at most
				// one branch fires per frame, and none fires at equal heights.
				if (action.GetState(SteamVR_Input_Sources.RightHand) && rightHandControllerTransform.position.y > leftHandControllerTransform.position.y)
				{
					forceControllerSide = HandSide.Left;
					_askRecalibration = false;
					rightHandModel.SetActive(false);
					leftHandModel.SetActive(true);
					Singleton<GameManager>.Instance.CalibratePrecise(rightHandControllerTransform);
				}
			}
		}
	}

	public int GetNumberOfControllersConnected()
	{
		return (leftControllerBehaviour.poseAction.GetDeviceIsConnected(leftControllerBehaviour.inputSource) ? 1 : 0)
			+ (rightControllerBehaviour.poseAction.GetDeviceIsConnected(rightControllerBehaviour.inputSource) ? 1 : 0);
	}

	internal void AskRecalibration()
	{
		// Clears the forced hiding on both controllers and shows both models, so either one can be
		// raised for the next pick.
		leftHandControllerTransform.GetComponent<HandHider>().ForceHide = false;
		rightHandControllerTransform.GetComponent<HandHider>().ForceHide = false;
		rightHandModel.SetActive(true);
		leftHandModel.SetActive(true);
		_askRecalibration = true;
	}

	internal void ResetForceControllerSide()
	{
		forceControllerSide = HandSide.None;
	}

	/// <summary>
	/// A tracker counts as the hand only when isHandATracker is set and at least two trackers
	/// exist; otherwise this returns null and HandTransform falls back to the controllers.
	/// </summary>
	internal Transform GetHandTracker()
	{
		if (TrackerManager.Count >= 2 && isHandATracker)
		{
			if (Singleton<CalibrationManager>.Instance.Calibrated)
			{
				return Singleton<CalibrationManager>.Instance.CalibratedHandTrackerTransform;
			}

			// the lowest tracker is the hand
			Transform lowest = null;
			for (uint i = 0; i < TrackerManager.Count; i++)
			{
				// The strict comparison keeps the first tracker when two share the lowest height.
				if (lowest == null || lowest.position.y > TrackerManager.GetTracker(i).position.y)
				{
					lowest = TrackerManager.GetTracker(i);
				}
			}
			return lowest;
		}
		return null;
	}

	internal Transform HandTransform
	{
		get
		{
			Transform handTracker = GetHandTracker();
			if (handTracker)
			{
				return handTracker;
			}
			// With no forced side, the left centre is used only if its object is active and the
			// left device is connected; any other case returns the right centre, whether or not
			// the right device is connected.
			if (forceControllerSide == HandSide.None)
			{
				if (leftHandCenterTransform.gameObject.activeSelf && leftActive)
				{
					return leftHandCenterTransform;
				}
				return rightHandCenterTransform;
			}
			// Any forced value other than Right, which here means Left, returns the left centre.
			if (forceControllerSide != HandSide.Right)
			{
				return leftHandCenterTransform;
			}
			return rightHandCenterTransform;
		}
	}

	internal Vector3 HandPosition
	{
		get
		{
			return HandTransform?.position ?? Vector3.zero;
		}
	}

	/// <summary>
	/// This has no isHandATracker or count check, unlike GetHandTracker: it returns null with no
	/// trackers and the single tracker when there is only one.
	/// </summary>
	internal Transform ElbowTransform
	{
		get
		{
			if (Singleton<CalibrationManager>.Instance.Calibrated)
			{
				return Singleton<CalibrationManager>.Instance.CalibratedElbowTrackerTransform;
			}

			// the highest tracker is the elbow
			Transform highest = null;
			for (uint i = 0; i < TrackerManager.Count; i++)
			{
				if (highest == null || highest.position.y < TrackerManager.GetTracker(i).position.y)
				{
					highest = TrackerManager.GetTracker(i);
				}
			}
			return highest;
		}
	}

	internal Vector3 ElbowPosition
	{
		get
		{
			if (ElbowTransform != null)
			{
				// TransformVector turns the calibration correction from tracker-local into world
				// space before it is subtracted, and then the point moves 0.075 units back along
				// the tracker's forward axis.
				return ElbowTransform.position - ElbowTransform.TransformVector(Singleton<CalibrationManager>.Instance.ElbowCorrection) - ElbowTransform.forward * 0.075f;
			}
			return Vector3.zero;
		}
	}

	internal Vector3 ElbowPositionNoCalibration
	{
		get
		{
			if (ElbowTransform != null)
			{
				// Applies the same backward step without the calibration correction.
				return ElbowTransform.position - ElbowTransform.forward * 0.075f;
			}
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Checks the same connection condition as the picking branch in Update, without its tracker
	/// count.
	/// </summary>
	internal bool PreciseCalibrationPossible()
	{
		return leftActive && rightActive;
	}
}
