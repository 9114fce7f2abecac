using Virtualis.Tools;
using Xunit;

public class SessionTests
{
    [Fact]
    public void SessionStartOpensThePanelUntilATrackerConnects()
    {
        var session = new Session();
        Assert.Equal("panel: open, fast | Trackers: 0 connected of 1 needed (orange) | Controllers: 0 connected of 1 needed (orange)"
            + " | Controllers: 0 connected of 2 needed (orange) | calibrate disabled", session.Line("panel:"));
        Assert.Contains("platform: pause", session.Do("click recalibrate"));
        Assert.Contains("calibrate disabled", session.Line("panel:"));

        session.Do("tracker 0 0.2 1 0", "wait 0.1");
        Assert.StartsWith("panel: open, fast | Trackers: 1 connected of 1 needed (blue)", session.Line("panel:"));
        Assert.EndsWith("calibrate enabled", session.Line("panel:"));

        Assert.Equal(0, SteamVR_Recenter.Instance.recenterCount);
        session.Do("head 0 1.2 0.1", "wait 0.1");
        Assert.Equal(1, SteamVR_Recenter.Instance.recenterCount);
    }

    [Fact]
    public void FastCalibrationByButtonOrKeyTakesTheSideOfTheElbowTracker()
    {
        var session = new Session();
        Assert.Contains("platform: play", session.Calibrate());
        Assert.Equal("right", session.Result("calibration_side"));
        Assert.False(session.Scene.preview.left);
        Assert.StartsWith("panel: closed", session.Line("panel:"));
        Assert.Equal("state: ElbowPlacement ToMin", session.Line("state:"));

        session = new Session();
        session.Do("head 0.01 1.2 0", "tracker 0 -0.25 0.95 0.05", "controller left -0.3 0.75 0.3", "wait 0.1");
        Assert.False(session.Scene.preview.left);
        string printed = session.Do("key C", "wait 0.1");
        Assert.Contains("platform: play", printed);
        Assert.Equal("left", session.Result("calibration_side"));
        Assert.True(session.Scene.preview.left);
        Assert.StartsWith("panel: closed", session.Line("panel:"));
    }
}
