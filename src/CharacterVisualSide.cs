using UnityEngine;

/// <summary>
/// Class CharacterVisualSide to give access how the hand is visualized on the user's side.
/// Visualization parameters : which side, with or without control panel,
/// on calibration or not
/// </summary>
[ExecuteInEditMode]
public class CharacterVisualSide : MonoBehaviour
{
	[SerializeField]
	private bool hideAll;
	
	[Header("Parameters")]
	[SerializeField]
	private bool calibration = true;
	[SerializeField]
	private bool leftSide = true;

	[Header("Left")]
	[SerializeField]
	private GameObject leftCalibrationController;
	[SerializeField]
	private GameObject leftHandController;
	[SerializeField]
	private GameObject leftTracker;

	
	[Header("Right")]
	[SerializeField]
	private GameObject rightCalibrationController;
	[SerializeField]
	private GameObject rightHandController;
	[SerializeField]
	private GameObject rightTracker;

	private void Start()
	{
		ChangeVisibility();
	}

	private void Update()
	{
		// In the editor the visibility follows inspector edits every frame. In play mode it
		// changes only through the setters.
		if (!Application.isPlaying)
		{
			ChangeVisibility();
		}
	}

	/// <summary>
	/// Change all GameObjects visibility based on class parameter
	/// </summary>
	private void ChangeVisibility()
	{
		// At most one side is shown, and a calibration controller appears only when calibration is
		// also on.
		leftCalibrationController.SetActive(leftSide && calibration && !hideAll);
		leftHandController.SetActive(leftSide && !hideAll);
		leftTracker.SetActive(leftSide && !hideAll);

		rightCalibrationController.SetActive(!leftSide && calibration && !hideAll);
		rightHandController.SetActive(!leftSide && !hideAll);
		rightTracker.SetActive(!leftSide && !hideAll);
	}

	public void ChangeSide(bool side)
	{
		if (leftSide != side)
		{
			leftSide = side;
			ChangeVisibility();
		}
	}
	
	public void HideAll(bool hide)
	{
		// This only stores the flag. It takes effect at the next visibility refresh, which in play
		// mode means a side or calibration change.
		hideAll = hide;
	}

	public bool IsLeftSide()
	{
		return leftSide;
	}

	public void ChangeCalibration(bool calib)
	{
		if (calibration != calib)
		{
			calibration = calib;
			ChangeVisibility();
		}
	}

	public bool IsCalibration()
	{
		return calibration;
	}
}
