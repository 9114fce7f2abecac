using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Virtualis;

/// <summary>
/// The linear feedback is what indicate the patient on which trajectory it is in relation to the bounds.
/// </summary>
public class LinearFeedback : MonoBehaviour
{
    /// <summary>
    /// Transforms to position the cursor
    /// </summary>
    public Transform minCursor, maxCursor;

    /// <summary>
    /// The cursor position
    /// </summary>
    public Transform cursor;

    /// <summary>
    /// A context setting for the bounds
    /// </summary>
    public Material inactiveBoundMaterial, activeBoundMaterial;

    /// <summary>
    /// A context setting for the cursor
    /// </summary>
    public Material cursorMaterial;

    /// <summary>
    /// The distance
    /// </summary>
    public float distance = 1.8f;

    /// <summary>
    /// Objects to activate or deactivate dependently on context
    /// </summary>
    public GameObject feedbackFire, feedbackBall;

    /// <summary>
    /// Getting the material to change
    /// </summary>
    private List<MeshRenderer> _minCursorRenderers = new List<MeshRenderer>();
    private List<MeshRenderer> _maxCursorRenderers = new List<MeshRenderer>();
    private List<MeshRenderer> _cursorRenderers = new List<MeshRenderer>();

    #region Unity Events

    private void Start()
    {
        // find all the renderers
        _minCursorRenderers = minCursor.GetComponentsInChildren<MeshRenderer>().ToList();
        _maxCursorRenderers = maxCursor.GetComponentsInChildren<MeshRenderer>().ToList();
        _cursorRenderers = cursor.GetComponentsInChildren<MeshRenderer>().ToList();
    }

    private void Update()
    {
        float progression = 1;
        if(Variables.SustainDuration > 0)
        {
            // Sustain progress from 0 to 1; a zero or negative duration leaves it at 1 so the
            // cursor sits at the bound instead of dividing by zero.
            progression = (Singleton<GameManager>.Instance.sustainElapsedTime / Variables.SustainDuration);
        }

        // The cursor moves from the centre toward the left or right bound of the current cannon.
        // For example, with distance 1.8 and progress 0.5 it sits 0.9 units from the centre.
        if(Canon.GetCurrentCannon().left)
        {
            cursor.localPosition = new Vector3(-distance * progression, 0, 0);
        }
        else
        {
            cursor.localPosition = new Vector3(distance * progression, 0, 0);
        }

        foreach(MeshRenderer renderer in _minCursorRenderers)
        {
            // An odd handDirection is a hold phase (HoldMin or HoldMax). The bound on the cannon's
            // side is lit only while the patient holds during HandMovement.
            renderer.material = Canon.GetCurrentCannon().left
                && (int)Singleton<GameManager>.Instance.handDirection % 2 == 1
                && Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
                ? activeBoundMaterial : inactiveBoundMaterial;
        }
        foreach(MeshRenderer renderer in _maxCursorRenderers)
        {
            renderer.material = !Canon.GetCurrentCannon().left
                && (int)Singleton<GameManager>.Instance.handDirection % 2 == 1
                && Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
                ? activeBoundMaterial : inactiveBoundMaterial;
        }
        foreach(MeshRenderer renderer in _cursorRenderers)
        {
            renderer.material = Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
                && (int)Singleton<GameManager>.Instance.handDirection % 2 == 1
                ? cursorMaterial : inactiveBoundMaterial;
        }

        // Fire and ball are mutually exclusive during HandMovement. Fire shows for directions
        // ordered after HoldMin, the ball for ToMin and HoldMin. Outside HandMovement both are
        // hidden.
        feedbackFire.SetActive(Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
            && Singleton<GameManager>.Instance.handDirection > GameManager.HandDirection.HoldMin);

        feedbackBall.SetActive(Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
            && !(Singleton<GameManager>.Instance.handDirection > GameManager.HandDirection.HoldMin));
    }

    #endregion
}
