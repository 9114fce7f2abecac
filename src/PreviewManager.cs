/*
 * Animates a character preview, in edit mode too, by looping one arm through the forearm range set
 * in Variables: it raises, holds, lowers and rests. The side flag picks which arm moves, which arm
 * is parked and which way the camera turns.
 */
using UnityEngine;

[ExecuteAlways]
public class PreviewManager : MonoBehaviour
{
    private float cameraRotation = 30;

    public bool left;

    public Transform rightArm;
    public Transform rightForeArm;
    public Transform leftArm;
    public Transform leftForeArm;

    public Transform cameraContainer;

    public CharacterVisualSide characterVisualSide;

    private float timeOffset = 0;

    private void Update()
    {
        float animationTime = 1;
        // One cycle lasts two ramps plus two holds, so with SustainDuration 1 it lasts 4 seconds,
        // and the modulo wraps timeOffset back toward 0.
        timeOffset = (timeOffset + Time.deltaTime) % (animationTime * 2 + Variables.SustainDuration * 2);

        float lerpValue = 0;
        if (timeOffset < animationTime)
        {
            lerpValue = timeOffset / animationTime;
        }
        else if (timeOffset < animationTime + Variables.SustainDuration)
        {
            lerpValue = 1;
        }
        else if (timeOffset < animationTime * 2 + Variables.SustainDuration)
        {
            // Ramps back down: at timeOffset 2.5 with sustain 1, lerpValue is 1 - (2.5 - 2) / 1 =
            // 0.5.
            lerpValue = 1 - (timeOffset - (animationTime + Variables.SustainDuration)) / animationTime;
        }
        else
        {
            lerpValue = 0;
        }

        // The result is negated; for min 10, max 45 and lerpValue 0.5 it gives -27.5.
        float forearmAngle = -Mathf.Lerp(Variables.ForearmAngleMin, Variables.ForearmAngleMax, lerpValue);
        float elbowRotationCorrected = GameManager.RotationCorrection(Variables.ElbowAngle_Abduction, Variables.ElbowAngle_Rotation);

        characterVisualSide.ChangeSide(left);



        if (left)
        {
            rightArm.localEulerAngles = new Vector3(-80, 0, 0);
            rightForeArm.localEulerAngles = Vector3.zero;

            leftArm.localEulerAngles = Vector3.zero;
            // Order matters because rotations do not commute, so the self-space tilt and swing
            // come before the world-space correction.
            leftArm.Rotate(Vector3.right, Variables.ElbowAngle_Abduction - 90, Space.Self);
            leftArm.Rotate(Vector3.up, -forearmAngle, Space.Self);
            leftArm.Rotate(Vector3.up, elbowRotationCorrected, Space.World);
            leftForeArm.localEulerAngles = new Vector3(0, 0, 90);

            cameraContainer.localEulerAngles = new Vector3(0, -cameraRotation, 0);
        }
        else
        {
            leftArm.localEulerAngles = new Vector3(-80, 0, 0);
            leftForeArm.localEulerAngles = Vector3.zero;

            rightArm.localEulerAngles = Vector3.zero;
            rightArm.Rotate(Vector3.right, Variables.ElbowAngle_Abduction - 90, Space.Self);
            rightArm.Rotate(Vector3.up, forearmAngle, Space.Self);
            rightArm.Rotate(Vector3.up, -elbowRotationCorrected, Space.World);
            rightForeArm.localEulerAngles = new Vector3(0, 0, -90);

            cameraContainer.localEulerAngles = new Vector3(0, cameraRotation, 0);
        }
    }
}
