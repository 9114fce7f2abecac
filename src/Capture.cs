using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class Capture to capture a screenshot of the current scene in editor for documentation.
/// Call for UnityEditor Windows.
/// </summary>
[ExecuteInEditMode]
[System.Serializable]
public class Capture : MonoBehaviour
{
    #region Serialized Fields

    [SerializeField]
    private TextureToPNG textureToPNG;

    [SerializeField]
    private float calibrationTimeBetweenCapture = 0.25f;

    [SerializeField]
    private string calibrationOutputPath = "Assets/Resources/Sprites/Calibration/";
    
    [SerializeField]
    private string calibrationFileName = "Calibration";
    
    [SerializeField]
    private string instantOutputPath = "Assets/";
    
    [SerializeField]
    private string instantFileName = "Instant";

    [SerializeField]
    private CharacterVisualSide characterVisualSide;
    #endregion

    private void Start()
    {
        // The automatic capture runs only in play mode, even though the component also runs in the
        // editor.
        if (Application.isPlaying)
        {
            StartCoroutine(CalibrationCapture());
        }
    }

    private IEnumerator CalibrationCapture()
    {

        // This loop captures the four variants: i 0–1 on the left side, i 2–3 on the right, and
        // odd i with calibration on.
        for (int i = 0; i < 4; i++)
        {
            characterVisualSide.ChangeCalibration(i % 2  == 1);

            characterVisualSide.ChangeSide(i < 2);

            yield return new WaitForSeconds(calibrationTimeBetweenCapture);

            // File names end in L or R for the side, plus P when calibration is shown, e.g.
            // Calibration_LP.
            textureToPNG.Capture(calibrationOutputPath, calibrationFileName + "_" +
                                               (characterVisualSide.IsLeftSide() ? "L" : "R") +
                                               (characterVisualSide.IsCalibration() ? "P" : ""));
        }
        // The output folder is opened once all four captures are written.
        textureToPNG.ShowExplorer(calibrationOutputPath);
    }
    
    /// <summary>
    /// Instantly capture in a PNG file the screenshot of the current Game view.
    /// Name define in notebook, saved in instantOutputPath.
    /// </summary>
    public void InstantCapture()
    {
        textureToPNG.Capture(instantOutputPath,instantFileName);
    }
}
