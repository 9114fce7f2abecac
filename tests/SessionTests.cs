/*
 * Drives whole sessions through the setup panel, calibration, the exercise cycle, the messages and
 * the results sent out. A Session takes text commands (head, tracker, controller, click, key, set,
 * wait) and answers with printed lines. Line reads a status line by its prefix, Result reads a
 * sent result, and helpers such as Calibrate, PlaceElbow and TurnTo move the arm. Each test
 * follows the game's order: devices connect, calibration closes the panel, the elbow is placed,
 * and then the forearm turns between the minimum and maximum angles. Each bound must be held for
 * the sustain duration.
 */
using System;
using System.IO;
using UnityEngine;
using Virtualis;
using Virtualis.Device.Tracker;
using Virtualis.Tools;
using Xunit;

public class SessionTests
{
    [Fact]
    public void SessionStartOpensThePanelUntilATrackerConnects()
    {
        var session = new Session();
        // Before any device connects, fast mode needs one tracker and one controller, precise mode
        // needs two controllers, and calibrate is disabled.
        Assert.Equal("panel: open, fast | Trackers: 0 connected of 1 needed (orange) | Controllers: 0 connected of 1 needed (orange)"
            + " | Controllers: 0 connected of 2 needed (orange) | calibrate disabled", session.Line("panel:"));
        // Asking to recalibrate pauses the platform, but it cannot enable calibration without a
        // tracker.
        Assert.Contains("platform: pause", session.Do("click recalibrate"));
        Assert.Contains("calibrate disabled", session.Line("panel:"));

        session.Do("tracker 0 0.2 1 0", "wait 0.1");
        // One connected tracker meets the need and turns its count blue.
        Assert.StartsWith("panel: open, fast | Trackers: 1 connected of 1 needed (blue)", session.Line("panel:"));
        Assert.EndsWith("calibrate enabled", session.Line("panel:"));

        Assert.Equal(0, SteamVR_Recenter.Instance.recenterCount);
        session.Do("head 0 1.2 0.1", "wait 0.1");
        // The first head pose recenters the view once.
        Assert.Equal(1, SteamVR_Recenter.Instance.recenterCount);
    }

    [Fact]
    public void FastCalibrationByButtonOrKeyTakesTheSideOfTheElbowTracker()
    {
        var session = new Session();
        // The default calibration lands on the right side and closes the panel, leaving the elbow
        // to be placed.
        Assert.Contains("platform: play", session.Calibrate());
        Assert.Equal("right", session.Result("calibration_side"));
        Assert.False(session.Scene.preview.left);
        Assert.StartsWith("panel: closed", session.Line("panel:"));
        Assert.Equal("state: ElbowPlacement ToMin", session.Line("state:"));

        session = new Session();
        // The tracker sits left of the head (x -0.25 against 0.01), so the C key calibrates the
        // left side and the preview follows.
        session.Do("head 0.01 1.2 0", "tracker 0 -0.25 0.95 0.05", "controller left -0.3 0.75 0.3", "wait 0.1");
        Assert.False(session.Scene.preview.left);
        string printed = session.Do("key C", "wait 0.1");
        Assert.Contains("platform: play", printed);
        Assert.Equal("left", session.Result("calibration_side"));
        Assert.True(session.Scene.preview.left);
        Assert.StartsWith("panel: closed", session.Line("panel:"));
    }

    [Fact]
    public void PreciseCalibrationTakesTheShoulderAtTheRaisedControllersTip()
    {
        var session = new Session();
        // A controller raised above the tracker switches the panel to precise mode, and pressing
        // and releasing its trigger calibrates.
        session.Do("head 0.01 1.2 0", "tracker 0 0.25 0.95 0.05", "controller left 0.2 1.1 0.1", "controller right 0.3 0.75 0.3", "wait 0.1");
        Assert.StartsWith("panel: open, precise", session.Line("panel:"));
        Assert.Contains("platform: play", session.Do("trigger left on", "wait 0.1", "trigger left off", "wait 0.1"));
        // The shoulder is taken at the controller's position moved 0.076 down and 0.04 forward,
        // giving (0.2, 1.024, 0.14).
        Assert.Equal(new Vector3(0.2f, 1.1f - 0.076f, 0.1f + 0.04f), CalibrationManager.Instance.CalibratedShoulderPosition);
        // The controller used to calibrate is force-hidden, and the other controller becomes the
        // hand.
        Assert.True(session.Scene.leftController.GetComponent<HandHider>().ForceHide);
        Assert.False(session.Scene.leftController.GetComponent<HandHider>().model.activeInHierarchy);
        Assert.Same(session.Scene.rightController.transform.GetChild(0), ControllerManager.Instance.HandTransform);

        session = new Session();
        // With a second tracker connected, that tracker becomes the hand instead.
        session.Do("head 0.01 1.2 0", "tracker 0 0.25 0.95 0.05", "tracker 1 0.3 0.7 0.3", "controller right 0 1.5 0.5", "wait 0.1", "click calibrate", "wait 0.1");
        Assert.Same(TrackerManager.GetTracker(1), ControllerManager.Instance.HandTransform);
    }

    [Fact]
    public void ExerciseCycleHoldsEachBoundAndSendsResults()
    {
        var session = new Session();
        session.Do("set sustain_duration 0.5", "connect");
        session.Calibrate();
        int minSustained = 0, maxSustained = 0;
        session.Game.events.OnMinValueSustained.AddListener(() => minSustained++);
        session.Game.events.OnMaxValueSustained.AddListener(() => maxSustained++);
        session.PlaceElbow();
        Assert.Equal("state: HandPlacement ToMax", session.Line("state:"));
        session.TurnTo(30);
        Assert.Equal("state: HandMovement ToMax", session.Line("state:"));
        // At 41 degrees, close to the 45 maximum, the hold starts; returning to 30 cancels it.
        session.TurnTo(41, 0.3f);
        Assert.Equal("state: HandMovement HoldMax", session.Line("state:"));
        session.TurnTo(30);
        Assert.Equal("state: HandMovement ToMax", session.Line("state:"));
        // Holding for 0.3 s is short of the 0.5 s sustain, so nothing is sustained yet. The second
        // 0.3 s brings the hold past 0.5 s, and the target turns to the minimum.
        session.TurnTo(45, 0.3f);
        Assert.Equal(0, maxSustained);
        session.TurnTo(45, 0.3f);
        Assert.Equal("state: HandMovement ToMin", session.Line("state:"));
        // Holding 8 degrees, below the 10 minimum, for 0.6 s sustains the minimum, and the cycle
        // starts over.
        session.TurnTo(8, 0.6f);
        Assert.Equal("state: HandMovement ToMax", session.Line("state:"));
        Assert.Equal((1, 1), (minSustained, maxSustained));
        // Besides the set bounds, the results record the angles the patient actually reached, 8
        // and 45.
        Assert.Equal("2", session.Result("repetitions"));
        Assert.Equal("8", session.Result("patient_min_angle_reached"));
        Assert.Equal("45", session.Result("patient_max_angle_reached"));
        Assert.Equal(("10", "45"), (session.Result("setted_min_angle_reached"), session.Result("setted_max_angle_reached")));
        Assert.Equal(("10", "10"), (session.Result("setted_min_abduction_reached"), session.Result("setted_max_abduction_reached")));
        Assert.Equal("75", session.Result("setted_max_rotation_reached"));

        session.TurnTo(30);
        // Moving the elbow 0.3 away returns the game to elbow placement.
        session.PlaceElbow(offset: 0.3f);
        Assert.Equal("state: ElbowPlacement ToMax", session.Line("state:"));
        float angle = Variables.ForearmAngle;
        session.Do("wait 0.2");
        // While the elbow is off, the forearm angle falls by 10 degrees within 0.2 s, checked
        // within half a degree.
        Assert.Equal(angle - 10, Variables.ForearmAngle, 0.5);
    }

    [Fact]
    public void StartAtMaximumAndZeroSustainChangeTheCycle()
    {
        var session = new Session();
        // Starting at the maximum makes the minimum the first target; with zero sustain, one frame
        // at the bound is enough.
        session.Do("set start_at_maximum_angle true", "set sustain_duration 0", "connect");
        session.Calibrate();
        session.PlaceElbow();
        session.TurnTo(30);
        Assert.Equal("state: HandMovement ToMin", session.Line("state:"));
        session.TurnTo(10, 1 / 60f);
        Assert.Equal("state: HandMovement ToMax", session.Line("state:"));
    }

    [Fact]
    public void PatientMessagesFollowTheStateAndTheTutorial()
    {
        var session = new Session();
        // An abduction of 60 gives the upward instruction, and 30 gives the outward one.
        session.Do("set sustain_duration 0", "set elbow_angle_abduction 60", "connect");
        Assert.Equal("patient: Please wait: the practitioner is calibrating the game.", session.Line("patient:"));
        session.Calibrate();
        Assert.Equal("patient: Place your elbow on the support.", session.Line("patient:"));
        session.PlaceElbow();
        Assert.Equal("patient: Take the handle of the crank.", session.Line("patient:"));
        session.TurnTo(30);
        Assert.Equal("patient: Turn the crank upward.", session.Line("patient:"));
        session.Do("set elbow_angle_abduction 30");
        session.PlaceElbow();
        session.TurnTo(30);
        Assert.Equal("patient: Turn the crank outward.", session.Line("patient:"));
        // Six repetitions end the tutorial messages.
        for (int i = 0; i < 6; i++)
        {
            session.TurnTo(45);
            session.TurnTo(10);
        }
        Assert.Equal("patient:", session.Line("patient:"));
        // Moving the elbow off and back starts the instructions again, now pointing inward toward
        // the minimum.
        session.PlaceElbow(offset: 0.3f);
        session.PlaceElbow();
        session.TurnTo(30);
        session.TurnTo(45);
        Assert.Equal("patient: Turn the crank inward.", session.Line("patient:"));
        // Turning the tutorial off clears the message, and turning it back on does not bring the
        // message back.
        session.Do("set tutorial false", "wait 0.1");
        Assert.Equal("patient:", session.Line("patient:"));
        session.Do("set tutorial true");
        session.TurnTo(10);
        Assert.Equal("patient:", session.Line("patient:"));
    }

    [Fact]
    public void PractitionerSeesMessagesWarningsArmChoiceAndRecalibrates()
    {
        var session = new Session();
        Assert.Equal("practitioner: Calibration needed.", session.Line("practitioner:"));
        session.Do("click arm-left", "wait 0.1");
        Assert.True(session.Scene.preview.left);
        session.Do("click changearm", "wait 0.1");
        Assert.False(session.Scene.preview.left);
        // A maximum of 100 or a minimum of -20 raises the range warning; a range of 10 to 45
        // clears it.
        session.Do("set forearm_angle_max 100", "wait 0.1");
        Assert.Equal("warning: shown", session.Line("warning:"));
        session.Do("set forearm_angle_max 45", "set forearm_angle_min -20", "wait 0.1");
        Assert.Equal("warning: shown", session.Line("warning:"));
        session.Do("set forearm_angle_min 10", "click arm-right", "wait 0.1");
        Assert.Equal("warning: hidden", session.Line("warning:"));

        session.Calibrate();
        Assert.Equal("practitioner: The patient places the elbow on the support.", session.Line("practitioner:"));
        session.PlaceElbow();
        Assert.Equal("practitioner: The patient takes the handle of the crank.", session.Line("practitioner:"));
        session.TurnTo(30);
        Assert.Equal("practitioner: The patient turns the crank inward.", session.Line("practitioner:"));
        session.TurnTo(10, 0.5f);
        // Half a second at 10 degrees shows the hold message.
        Assert.Equal("practitioner: The patient holds the minimum angle.", session.Line("practitioner:"));

        // Recalibrating opens the panel again, and a tracker on the left side recalibrates for the
        // left arm.
        Assert.Contains("platform: pause", session.Do("click recalibrate"));
        Assert.StartsWith("panel: open", session.Line("panel:"));
        session.Do("tracker 0 -0.25 0.95 0.05", "controller right -0.3 0.75 0.3", "wait 0.1", "click calibrate", "wait 0.1");
        Assert.Equal("left", session.Result("calibration_side"));
        Assert.StartsWith("panel: closed", session.Line("panel:"));
    }

    [Fact]
    public void AskedRangesAreSentOnConnectAndWiden()
    {
        var session = new Session();
        // Connecting sends the asked ranges within 0.6 s: abduction 10 to 10, rotation 75 to 75,
        // and angle 10 to 45.
        session.Do("connect", "wait 0.6");
        Assert.Equal(("10", "10", "75", "75", "10", "45"), (session.Result("asked_min_abduction"), session.Result("asked_max_abduction"),
            session.Result("asked_min_rotation"), session.Result("asked_max_rotation"), session.Result("asked_min_angle"), session.Result("asked_max_angle")));
        // Raising abduction to 50 only moves its maximum, and a -5 minimum angle widens the angle
        // range downward.
        session.Do("set elbow_angle_abduction 50", "set forearm_angle_min -5", "wait 1");
        Assert.Equal(("10", "50", "-5", "45"), (session.Result("asked_min_abduction"), session.Result("asked_max_abduction"),
            session.Result("asked_min_angle"), session.Result("asked_max_angle")));
    }

    [Fact]
    public void QuitSendsParametersAndResultsAndEndsTheRun()
    {
        var session = new Session();
        session.Do("set tutorial false");
        session.Calibrate();
        TextWriter console = Console.Out;
        var sent = new StringWriter();
        // Console output is captured to read what quitting sends, and the finally block restores
        // it for later tests.
        Console.SetOut(sent);
        try
        {
            // Execute returns false when the command ends the run.
            Assert.False(session.Host.Execute("click quit"));
        }
        finally
        {
            Console.SetOut(console);
        }
        // What is sent contains both the parameters, such as tutorial, and the results, such as
        // the calibration side.
        Assert.Contains("tutorial = false", sent.ToString());
        Assert.Contains("calibration_side = right", sent.ToString());
    }
}
