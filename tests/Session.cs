using System.Globalization;
using System.IO;
using UnityEngine;
using Virtualis;
using Xunit;

/// <summary>
/// A run of the start, driven by its commands, as a person types them.
/// </summary>
public class Session
{
    readonly StringWriter output = new StringWriter();

    public Host Host { get; }
    public Scene Scene => Host.Scene;
    public GameManager Game => Scene.gameManager;

    public Session() => Host = new Host(output);

    /// <summary>
    /// Runs the commands and returns what they printed.
    /// </summary>
    public string Do(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (string line in lines)
        {
            Host.Execute(line);
        }
        return output.ToString();
    }

    public static string At(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", v.x, v.y, v.z);

    public string Result(string name) =>
        PatientManager.GPv3.Results.TryGetValue(name, out object value) ? PatientManager.Communication.Format(value) : null;

    /// <summary>
    /// Head, one elbow tracker right of the head, the right controller hanging below it, a click
    /// on Calibrate, then the hand away from the crank.
    /// </summary>
    public string Calibrate(bool right = true)
    {
        float side = right ? 1 : -1;
        return Do("head 0.01 1.2 0", $"tracker 0 {0.25f * side} 0.95 0.05", $"controller {(right ? "right" : "left")} {0.3f * side} 0.75 0.3",
            "wait 0.1", "click calibrate", "wait 0.1", $"controller {(right ? "right" : "left")} 0 1.6 -0.5");
    }

    /// <summary>
    /// Puts the elbow tracker where the tracked elbow meets its target.
    /// </summary>
    public void PlaceElbow(float offset = 0)
    {
        CalibrationManager calibration = CalibrationManager.Instance;
        Vector3 target = Game.ElbowTargetPosition + Vector3.up * offset;
        Do($"tracker 0 {At(target + calibration.ElbowCorrection + Vector3.forward * 0.075f)}", "wait 0.1");
    }

    /// <summary>
    /// Moves the hand controller to the hand target at that forearm angle.
    /// </summary>
    public string TurnTo(float angle, float seconds = 0.1f, string hand = "right") =>
        Do($"controller {hand} {At(Game.GetHandTargetPosition(angle))}", $"wait {seconds.ToString(CultureInfo.InvariantCulture)}");

    public string Line(string start)
    {
        foreach (string line in Do("show").Split('\n'))
        {
            if (line.StartsWith(start))
            {
                return line.Trim();
            }
        }
        Assert.Fail("no line " + start);
        return null;
    }
}
