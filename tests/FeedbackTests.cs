/*
 * Checks the feedback that shows the patient and the practitioner where the arm is. This covers
 * the two crank models placed from the calibrated elbow target, the circular and linear gauges
 * that follow the forearm angle and the hold, and the curved arrow and fill circle. It also covers
 * the debug arm markers, the hand hider, the preview character and the tracker model. Moving
 * builds the common start: a calibrated session with the elbow placed and the forearm at 30
 * degrees, heading to the maximum. Near and SameRotation compare positions and rotations within a
 * small tolerance.
 */
using System.Linq;
using UnityEngine;
using Virtualis.Device.Tracker;
using Xunit;

public class FeedbackTests
{
    /// <summary>
    /// Vectors count as equal within 0.001 units, and the failure message shows both values.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Compares where the two rotations send the forward and up axes. Because q and -q are the same
    /// rotation, they count as equal.
    /// </summary>
    static void SameRotation(Quaternion expected, Quaternion actual)
    {
        Near(expected * Vector3.forward, actual * Vector3.forward);
        Near(expected * Vector3.up, actual * Vector3.up);
    }

    /// <summary>
    /// Uses a one-second sustain, so a bound must be held for a full second. The right flag picks
    /// both the calibrated side and the controller that is turned.
    /// </summary>
    static Session Moving(bool right = true)
    {
        var session = new Session();
        session.Do("set sustain_duration 1", "connect");
        session.Calibrate(right);
        session.PlaceElbow();
        session.TurnTo(30, 0.1f, right ? "right" : "left");
        Assert.Equal("state: HandMovement ToMax", session.Line("state:"));
        return session;
    }

    [Fact]
    public void HandCrankV2StandsUnderTheElbowTargetAndReachesTheForearmLength()
    {
        var session = new Session();
        HandCrankV2 crank = session.Scene.handCrankV2;
        // Before calibration, the crank waits out of sight at y = -10.
        Assert.Equal(-10, crank.transform.position.y);
        session.Calibrate(right: false);
        Vector3 target = session.Game.ElbowTargetPosition;
        // Calibration puts the crank on the floor under the elbow target.
        Near(new Vector3(target.x, 0, target.z), crank.transform.position);
        // The left side mirrors the model with a negative x scale.
        Assert.Equal(-1, crank.transform.localScale.x);
        Near(target, crank.elbowHolder.position);
        SameRotation(Quaternion.Euler(0, 0, Variables.ElbowAngle_Abduction - 90), crank.elbowHolder.localRotation);
        SameRotation(Quaternion.Euler(-Variables.ForearmAngle, 0, 0), crank.forearmBase.localRotation);
        float forearm = CalibrationManager.Instance.CalibratedForearmLength;
        Assert.Equal(forearm, Vector3.Distance(crank.forearmBase.position, crank.handleIndicator.position), 3);
        // The middle piece stretches so the total length matches the forearm. A 0.35 forearm gives
        // (0.35 - 0.15) / 0.2 = 1.
        Assert.Equal((forearm - 0.15f) / 0.2f, crank.forearmMiddle.localScale.z, 3);
        // The belt texture scrolls with the angle, so 30 degrees gives an offset of 0.4.
        Assert.Equal(0.4f * Variables.ForearmAngle / 30, crank.beltMaterial.mainTextureOffset.y, 4);
        Assert.True(crank.elbowIndicator.gameObject.activeSelf);
        // The handle indicator only shows once the elbow is placed.
        Assert.False(crank.handleIndicator.gameObject.activeSelf);
        session.PlaceElbow();
        Assert.True(crank.handleIndicator.gameObject.activeSelf);
    }

    [Fact]
    public void HandCrankShowsOnceCalibratedUnderTheElbowTarget()
    {
        var session = new Session();
        HandCrank crank = session.Scene.handCrank;
        Assert.False(crank.handcrank_vertical.activeSelf);
        session.Calibrate(right: false);
        Assert.True(crank.handcrank_vertical.activeSelf);
        // The left side is mirrored through the parent's negative x scale.
        Assert.Equal(-1, crank.handcrank_vertical.transform.parent.localScale.x);
        Vector3 target = session.Game.ElbowTargetPosition;
        Near(new Vector3(target.x, 0, target.z), crank.distancePivot.position);
        Assert.Equal(target.y, crank.elbowHeightPivot.position.y, 3);
        Assert.Equal(CalibrationManager.Instance.CalibratedForearmLength, crank.handPositionPivot.localPosition.z, 4);
        // The base support stands 0.05 above the floor.
        Assert.Equal(0.05f, crank.baseSupport.position.y, 4);
        Assert.True(crank.elbowPositionFeedbackEffect.gameObject.activeSelf);
        Assert.False(crank.handPositionFeedback.activeSelf);
    }

    [Fact]
    public void CircularFeedbackTurnsToTheAnglesAndLightsTheTarget()
    {
        Session session = Moving(right: false);
        CircularFeedback feedback = session.Scene.circularFeedback;
        // A cursor for angle a is turned -(90 - a) degrees about z, so the 10 degree minimum sits
        // at -80.
        SameRotation(Quaternion.Euler(0, 0, -(90 - 10)), feedback.minCursor.localRotation);
        SameRotation(Quaternion.Euler(0, 0, -(90 - 45)), feedback.maxCursor.localRotation);
        SameRotation(Quaternion.Euler(0, 0, -(90 - Variables.ForearmAngleUnclamped)), feedback.cursor.localRotation);
        MeshRenderer Renderer(Transform cursor) => cursor.GetComponentsInChildren<MeshRenderer>().Single();
        // While heading to the maximum, only the maximum bound shows the active material.
        Assert.Same(feedback.inactiveBoundMaterial, Renderer(feedback.minCursor).material);
        Assert.Same(feedback.activeBoundMaterial, Renderer(feedback.maxCursor).material);
        Assert.Same(feedback.cursorMaterial, Renderer(feedback.cursor).material);
        session.TurnTo(45, 0.1f, "left");
        // At the maximum the cursor takes the active material; past it, at 60 degrees, it takes
        // the over-bounds material.
        Assert.Same(feedback.activeBoundMaterial, Renderer(feedback.cursor).material);
        session.TurnTo(60, 0.1f, "left");
        Assert.Same(feedback.cursorOverboundsMaterial, Renderer(feedback.cursor).material);
    }

    [Fact]
    public void LinearFeedbackMovesTowardTheCurrentCannonWithTheHold()
    {
        Session session = Moving();
        LinearFeedback feedback = session.Scene.linearFeedback;
        Assert.True(feedback.feedbackFire.activeSelf);
        Assert.False(feedback.feedbackBall.activeSelf);
        session.TurnTo(45, 0.5f);
        Assert.True(Canon.GetCurrentCannon().left);
        // The cursor slides toward the left cannon by 1.8 per second held. Holding for 0.5 s puts
        // it near -0.9, which is below -0.5.
        Assert.Equal(-1.8f * session.Game.sustainElapsedTime, feedback.cursor.localPosition.x, 3);
        Assert.True(feedback.cursor.localPosition.x < -0.5f);
        Assert.Same(feedback.activeBoundMaterial, feedback.minCursor.GetComponentsInChildren<MeshRenderer>().Single().material);
        Assert.Same(feedback.cursorMaterial, feedback.cursor.GetComponentsInChildren<MeshRenderer>().Single().material);
        // Another 0.6 s makes the hold longer than the one-second sustain, so the fire feedback
        // gives way to the ball.
        session.TurnTo(45, 0.6f);
        Assert.False(feedback.feedbackFire.activeSelf);
        Assert.True(feedback.feedbackBall.activeSelf);
    }

    [Fact]
    public void ArrowSpansTheRangeWhileMovingAndTheCircleFillsWhileHolding()
    {
        Session session = Moving();
        CurvedArrow arrow = session.Scene.messages.curvedArrow;
        Assert.True(arrow.gameObject.activeSelf);
        Near(session.Game.ElbowTargetPosition, arrow.transform.position);
        // The arrow angles are 180 minus the bounds, so 10 and 45 give 170 and 135.
        Assert.Equal((180 - 10, 180 - 45), (arrow.startAngle, arrow.endAngle));
        Mesh mesh = arrow.GetComponent<MeshFilter>().mesh;
        Assert.NotEmpty(mesh.triangles);
        session.Do("set forearm_angle_max 50", "wait 0.1");
        Assert.Equal(180 - 50, arrow.endAngle);
        // Changing a bound builds a new mesh instead of editing the old one.
        Assert.NotSame(mesh, arrow.GetComponent<MeshFilter>().mesh);

        session.TurnTo(50, 0.5f);
        Transform circle = session.Scene.messages.sustainCircle;
        // Holding a bound swaps the arrow for the circle, placed at the hand target for that
        // angle.
        Assert.False(arrow.gameObject.activeSelf);
        Assert.True(circle.gameObject.activeSelf);
        Near(session.Game.GetHandTargetPosition(50), circle.position);
        // With a one-second sustain, the fill equals the seconds held.
        Assert.Equal(session.Game.sustainElapsedTime, session.Scene.messages.sustainCircleProgression.fillAmount, 3);
    }

    [Fact]
    public void DebugKeyShowsTheArmMarkersOfTheCalibratedModel()
    {
        var session = new Session();
        session.Calibrate();
        PatientArmFeedback markers = session.Scene.armFeedback;
        Assert.False(markers.debug_elbow.gameObject.activeSelf);
        // The D key toggles the markers; each press is followed by a wait so the change is
        // applied.
        session.Do("key D", "wait 0.1");
        Assert.True(markers.debug_shoulder.gameObject.activeSelf && markers.debug_elbow.gameObject.activeSelf && markers.debug_hand.gameObject.activeSelf);
        CalibrationManager calibration = CalibrationManager.Instance;
        Near(calibration.CalibratedShoulderPosition, markers.debug_shoulder.position);
        // The elbow marker lies one arm length from the shoulder, and the hand marker lies one
        // forearm length from the tracked elbow.
        Assert.Equal(calibration.CalibratedArmLength, Vector3.Distance(calibration.CalibratedShoulderPosition, markers.debug_elbow.position), 3);
        Assert.Equal(calibration.CalibratedForearmLength, Vector3.Distance(ControllerManager.Instance.ElbowPosition, markers.debug_hand.position), 3);
        Near(ControllerManager.Instance.HandPosition, markers.debug_handtracker.position);
        session.Do("key D", "wait 0.1");
        Assert.False(markers.debug_hand.gameObject.activeSelf);
    }

    [Fact]
    public void HandHiderShowsTheModelOfTheSideAboveTheFloor()
    {
        var session = new Session();
        session.Do("controller left -0.3 1 0.3", "wait 0.1");
        HandHider left = session.Scene.leftController.GetComponent<HandHider>();
        Assert.True(left.model.activeSelf);
        // After more than a second below the floor, neither model shows.
        session.Do("controller left -0.3 -0.1 0.3", "wait 1.1");
        Assert.False(left.model.activeSelf || left.modelReverse.activeSelf);
        session.Calibrate(right: true);
        // Once calibrated for the right arm, the left controller above the floor shows the reverse
        // model.
        session.Do("controller left -0.3 1 0.3", "wait 1.1");
        Assert.False(left.model.activeSelf);
        Assert.True(left.modelReverse.activeSelf);
        // ForceHide hides both models whatever the controller's position.
        left.ForceHide = true;
        session.Do("wait 0.1");
        Assert.False(left.model.activeSelf || left.modelReverse.activeSelf);
    }

    [Fact]
    public void PreviewArmRaisesHoldsLowersAndRestsOnThePickedSide()
    {
        var session = new Session();
        session.Do("set sustain_duration 0.5");
        PreviewManager preview = session.Scene.preview;
        // Waits for the preview to settle before taking the resting arm direction.
        session.Do("wait 2.7");
        Vector3 rest = preview.rightArm.forward;
        // Samples the right arm's angle from rest over 180 frames, which is three seconds.
        float[] angles = Enumerable.Range(0, 180).Select(_ =>
        {
            session.Do("wait 0.01666667");
            return Vector3.Angle(rest, preview.rightArm.forward);
        }).ToArray();
        Assert.Equal(35, angles.Max(), 1);
        // The arm reaches 35 degrees and stays there for 30 to 33 frames, about the half-second
        // sustain. It also rests for as long.
        Assert.InRange(angles.Count(a => a > 34.9f), 30, 33);
        Assert.InRange(angles.Count(a => a < 0.1f), 30, 33);
        // The unused arm hangs turned -80 degrees about x.
        SameRotation(Quaternion.Euler(-80, 0, 0), preview.leftArm.localRotation);
        GameObject character = session.Scene.previewCharacter.gameObject;
        // A part counts as shown if a mesh renderer with that name is among the character's
        // children.
        bool Shown(string part) => character.transform.GetComponentsInChildren<MeshRenderer>().Any(r => r.gameObject.name == part);
        Assert.True(Shown("rightHandController") && Shown("rightTracker") && !Shown("leftHandController"));
        // Picking the left arm swaps which arm moves and which devices are drawn.
        session.Do("click arm-left", "wait 0.1");
        SameRotation(Quaternion.Euler(-80, 0, 0), preview.rightArm.localRotation);
        Assert.True(Shown("leftHandController") && Shown("leftTracker") && !Shown("rightTracker"));
    }

    [Fact]
    public void NewTrackerGetsTheTrackerModel()
    {
        var session = new Session();
        session.Do("tracker 0 0.2 1 0");
        Transform tracker = TrackerManager.GetTracker(0);
        // A new tracker gets exactly one child, a clone of the tracker model placed on it.
        Assert.Equal(1, tracker.childCount);
        Assert.Equal("TrackerModel(Clone)", tracker.GetChild(0).gameObject.name);
        Near(tracker.position, tracker.GetChild(0).position);
    }
}
