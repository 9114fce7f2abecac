/*
 * Dial showing the forearm angle between its calibrated bounds. Each frame, Update turns the min,
 * max and current cursors about their local z from the Variables angles, mirrored for the
 * calibrated side by GetAngle. It also picks each renderer's material from GameManager's software
 * state and hand direction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CircularFeedback : MonoBehaviour
{
    public Transform minCursor;
    public Transform maxCursor;
    public Transform cursor;

    public Material inactiveBoundMaterial;
    public Material activeBoundMaterial;
    public Material cursorMaterial;
    public Material cursorOverboundsMaterial;
    
    private List<MeshRenderer> _minCursorRenderers = new List<MeshRenderer>();
    private List<MeshRenderer> _maxCursorRenderers = new List<MeshRenderer>();
    private List<MeshRenderer> _cursorRenderers = new List<MeshRenderer>();
    
    // Start is called before the first frame update
    void Start()
    {
        // Renderers are collected once, so children added later keep their own material.
        _minCursorRenderers = minCursor.GetComponentsInChildren<MeshRenderer>().ToList();
        _maxCursorRenderers = maxCursor.GetComponentsInChildren<MeshRenderer>().ToList();
        _cursorRenderers    = cursor.GetComponentsInChildren<MeshRenderer>().ToList();
    }

    // Update is called once per frame
    void Update()
    {
        // Bounds are re-read each frame, so changes in Variables show at once.
        minCursor.localEulerAngles = new Vector3(0f, 0f, GetAngle(Variables.ForearmAngleMin));
        maxCursor.localEulerAngles = new Vector3(0f, 0f, GetAngle(Variables.ForearmAngleMax));
        
        cursor.localEulerAngles = new Vector3(0f, 0f, GetAngle(Variables.ForearmAngleUnclamped));
        
        foreach (MeshRenderer meshRenderer in _minCursorRenderers)
        {
            // The min bound is highlighted for ToMin and HoldMin and the max bound for ToMax and
            // HoldMax, only in hand movement mode.
            meshRenderer.material = GameManager.Instance.handDirection <= GameManager.HandDirection.HoldMin && GameManager.Instance.softwareState == GameManager.SoftwareState.HandMovement ? activeBoundMaterial : inactiveBoundMaterial;

        }
        
        foreach (MeshRenderer meshRenderer in _maxCursorRenderers)
        {
            meshRenderer.material = GameManager.Instance.handDirection > GameManager.HandDirection.HoldMin && GameManager.Instance.softwareState == GameManager.SoftwareState.HandMovement ? activeBoundMaterial : inactiveBoundMaterial;
        }

        foreach (MeshRenderer meshRenderer in _cursorRenderers)
        {
            bool handMovement = GameManager.Instance.softwareState == GameManager.SoftwareState.HandMovement;
            // angleInBounds is true when the angle is at most 10° beyond either bound, e.g. bounds
            // 20–80 accept 10 to 90.
            bool angleInBounds = !(Variables.ForearmAngleUnclamped < Variables.ForearmAngleMin - 10 || Variables.ForearmAngleUnclamped > Variables.ForearmAngleMax + 10);
            // Hand directions with odd underlying values count as holding.
            bool holding = (int)GameManager.Instance.handDirection % 2 == 1;
            // Outside hand movement every part is inactive; otherwise the cursor shows out of
            // bounds, then holding, then plain, in that priority.
            meshRenderer.material = handMovement ? (angleInBounds ? (holding ? activeBoundMaterial : cursorMaterial) : cursorOverboundsMaterial) : inactiveBoundMaterial;
        }
    }

    private float GetAngle(float baseAngle)
    {
        // Converts to a dial rotation: 30 becomes 60 on the right side and -60 on the left, which
        // mirrors the dial.
        float result = 90f - baseAngle;

        return CalibrationManager.Instance.CalibratedHandSide == CalibrationManager.Side.Left ? -result : result;
    }
}
