/*
 * Reads one whitespace-separated command per line and turns it into changes on the scene that
 * Scene.Load builds. Commands cover poses for the head, trackers and controllers, trigger and key
 * input, platform parameters and connection, practitioner clicks, test helpers, and waits that
 * pass a number of seconds to the engine. Execute splits the line and Run picks a case by the
 * first word and the word count. A command that matches no case, or whose numbers, index or hand
 * name fail to parse, prints the usage line. Show, results, dropdown and validate print what the
 * screens and the platform hold to the same writer the scene logs to.
 */
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using Valve.VR;
using Virtualis;
using Virtualis.Device.Tracker;

/// <summary>
/// The host's part: it takes the typed commands of the devices, the keyboard, the practitioner
/// and the care platform, runs the frames and prints what the screens show.
/// </summary>
public class Host
{
    /// <summary>
    /// Printed whenever a command is not recognised or its arguments fail to parse; it lists every
    /// form Run accepts.
    /// </summary>
    const string Usage = "usage: head X Y Z | tracker I X Y Z | controller left|right X Y Z | controller left|right off"
        + " | trigger left|right on|off | key NAME | set NAME VALUE | connect | click calibrate|recalibrate|changearm|arm-left|arm-right|quit"
        + " | wait SECONDS | show | results | capture FOLDER | analyse SECONDS SCALE | validate digit|phone CHARS | dropdown A B";

    /// <summary>
    /// Receives every printed line; the same writer is passed to Scene.Load, so platform pause and
    /// play lines appear among the command output.
    /// </summary>
    readonly TextWriter output;

    /// <summary>
    /// Built once in the constructor, so each Host drives a single session.
    /// </summary>
    public Scene Scene { get; }

    public Host(TextWriter output)
    {
        this.output = output;
        // Loading resets the game's statics, so a second Host starts from initial values rather
        // than from the state the first one left.
        Scene = Scene.Load(output);
    }

    /// <summary>
    /// Runs one command line; false once the run has ended.
    /// </summary>
    public bool Execute(string line)
    {
        // A null separator array splits on any whitespace and empty entries are dropped, so
        // repeated spaces or tabs are harmless; a blank line gives no words and is ignored.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            // Run returns false when no case matches the first word with that word count; a
            // FormatException comes from a number, index or hand name that fails to parse, or from
            // an out-of-range tracker index, and both print the usage line.
            if (!Run(words))
            {
                output.WriteLine(Usage);
            }
        }
        catch (FormatException)
        {
            output.WriteLine(Usage);
        }
        // The caller's loop ends once Application.quitting is true, checked after every non-blank
        // command; a blank line always returns true.
        return !Application.quitting;
    }

    /// <summary>
    /// The invariant culture makes the dot the decimal separator whatever the machine's locale:
    /// "0.5" parses, while "0,5" throws FormatException because NumberStyles.Float allows no group
    /// separator.
    /// </summary>
    static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads three consecutive words from index first as x, y and z; for "head 0 1.6 0" with first
    /// 1 this gives (0, 1.6, 0).
    /// </summary>
    static Vector3 Position(string[] words, int first) => new Vector3(Number(words[first]), Number(words[first + 1]), Number(words[first + 2]));

    /// <summary>
    /// Any word other than left or right throws FormatException, which Execute reports with the
    /// usage line.
    /// </summary>
    static SteamVR_Input_Sources Hand(string word) => word switch
    {
        "left" => SteamVR_Input_Sources.LeftHand,
        "right" => SteamVR_Input_Sources.RightHand,
        _ => throw new FormatException()
    };

    /// <summary>
    /// Each case is picked by the first word together with the exact word count, so "head 0 1"
    /// falls through to false instead of reading past the array.
    /// </summary>
    bool Run(string[] words)
    {
        switch (words[0])
        {
            case "head" when words.Length == 4:
                Scene.head.transform.position = Position(words, 1);
                return true;
            case "tracker" when words.Length == 5:
                PlaceTracker(int.Parse(words[1], CultureInfo.InvariantCulture), Position(words, 2));
                return true;
            // The three-word off form and the five-word positioned form differ in count, so at
            // most one of them matches.
            case "controller" when words.Length == 3 && words[2] == "off":
                Scene.poseAction.Set(Hand(words[1]), false);
                return true;
            case "controller" when words.Length == 5:
                SteamVR_Input_Sources hand = Hand(words[1]);
                Vector3 position = Position(words, 2);
                // The pose action is switched on for the hand before the matching controller
                // object is moved; left moves leftController, right moves rightController.
                Scene.poseAction.Set(hand, true);
                (hand == SteamVR_Input_Sources.LeftHand ? Scene.leftController : Scene.rightController).transform.position = position;
                return true;
            case "trigger" when words.Length == 3 && (words[2] == "on" || words[2] == "off"):
                Scene.triggerAction.Set(Hand(words[1]), words[2] == "on");
                return true;
            // Enum.TryParse is case-sensitive here, so the name must match a KeyCode member, as
            // "key C" for the calibrationKey Scene gives the InputManager; a failing name falls
            // through to the usage line.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key):
                Input.Press(key);
                return true;
            case "set" when words.Length == 3:
                // The result of TrySetParameter is discarded, so a rejected name or value is still
                // reported as a handled command.
                PatientManager.GPv3.TrySetParameter(words[1], words[2]);
                return true;
            case "connect" when words.Length == 1:
                // The flag is set before OnInitialization is invoked, so listeners it calls
                // already see the connection as established.
                PatientManager.Communication.CommunicationEtablished = true;
                PatientManager.Communication.OnInitialization.Invoke();
                return true;
            case "click" when words.Length == 2:
                return Click(words[1]);
            case "wait" when words.Length == 2:
                Engine.Run(Number(words[1]));
                return true;
            case "show" when words.Length == 1:
                Show();
                return true;
            case "analyse" when words.Length == 3:
                // Both numbers are parsed before the analyser object exists, so a bad number
                // leaves no analyser behind; each accepted command adds another one that stays in
                // the scene.
                float seconds = Number(words[1]), scale = Number(words[2]);
                var analyser = new GameObject("CastleDestructionAnalyser").AddComponent<Debug_CastleDestructionAnalyser>();
                analyser.timeBetwennTwoBullets = seconds;
                analyser.timeScale = scale;
                return true;
            case "capture" when words.Length == 2:
                Capture(words[1]);
                return true;
            case "validate" when words.Length == 3 && (words[1] == "digit" || words[1] == "phone"):
                // digit picks TMP_DigitValidator and phone TMP_PhoneNumberValidator; any other
                // kind never reaches here because of the case guard.
                Validate(words[1] == "digit" ? new TMP_DigitValidator() : new TMP_PhoneNumberValidator(), words[2]);
                return true;
            case "dropdown" when words.Length == 3:
                // The first dropdown's value is assigned before the second word is parsed.
                Scene.dropdown.value = int.Parse(words[1], CultureInfo.InvariantCulture);
                Scene.dropdownWithPlaceholder.value = int.Parse(words[2], CultureInfo.InvariantCulture);
                // OnButtonClick runs only after both values are in place, and dropdownText's text
                // is printed after it; the dropdown with placeholder starts at -1 from
                // Scene.Build.
                Scene.dropdownSample.OnButtonClick();
                output.WriteLine(Scene.dropdownText.text);
                return true;
            case "results" when words.Length == 1:
                foreach (var result in PatientManager.GPv3.Results)
                {
                    // Each value is rendered by the platform's Format, one key = value line per
                    // result.
                    output.WriteLine($"{result.Key} = {PatientManager.Communication.Format(result.Value)}");
                }
                return true;
        }
        return false;
    }

    /// <summary>
    /// The documentation capture, writing into the folder: the four calibration pictures a
    /// quarter second apart, and an instant one now. It takes the preview character over, so the
    /// preview's animation, which sets the character's side each frame, stops.
    /// </summary>
    void Capture(string folder)
    {
        Scene.preview.enabled = false;
        // A trailing slash is added when missing, since both output paths are this one folder
        // string: "shots" becomes "shots/", "shots/" is kept.
        folder = folder.EndsWith("/") ? folder : folder + "/";
        Directory.CreateDirectory(folder);
        var gameObject = new GameObject("Capture");
        // The object stays inactive while its components are wired, so their Awake and OnEnable
        // run only on activation, after the private fields below are set.
        gameObject.SetActive(false);
        TextureToPNG texture = gameObject.AddComponent<TextureToPNG>();
        // Fields are filled by name through Scene.Set, which also reaches private members; the
        // renderer gets the same preview texture and camera that Scene built.
        Scene.Set(texture, "render", Scene.previewTexture);
        Scene.Set(texture, "cam", Scene.previewCamera);
        global::Capture capture = gameObject.AddComponent<global::Capture>();
        Scene.Set(capture, "textureToPNG", texture);
        Scene.Set(capture, "characterVisualSide", Scene.previewCharacter);
        Scene.Set(capture, "calibrationOutputPath", folder);
        Scene.Set(capture, "instantOutputPath", folder);
        gameObject.SetActive(true);
        capture.InstantCapture();
    }

    /// <summary>
    /// Types the characters one by one into an input field with that validator, as the field
    /// sends them, and prints the field.
    /// </summary>
    void Validate(TMP_InputValidator validator, string characters)
    {
        // The field starts empty with the caret at 0; both go by reference, so each call sees the
        // text and caret the previous character left, and only the final text is printed.
        string text = "";
        int caret = 0;
        foreach (char ch in characters)
        {
            validator.Validate(ref text, ref caret, ch);
        }
        output.WriteLine(text);
    }

    /// <summary>
    /// A new index connects a new tracker, which the scene hands to TrackerHandler.
    /// </summary>
    void PlaceTracker(int index, Vector3 position)
    {
        var trackers = TrackerManager.Instance.trackers;
        // Indices from 0 to Count are accepted: an existing index moves that tracker and Count
        // appends one, so with two trackers "tracker 2" adds a third while "tracker 3" or a
        // negative index prints the usage line.
        if (index < 0 || index > trackers.Count)
        {
            throw new FormatException();
        }
        if (index == trackers.Count)
        {
            // The new transform is in TrackerManager's list before AssignGameObjectToTracker is
            // called.
            trackers.Add(new GameObject("Tracker" + index).transform);
            Scene.trackerHandler.AssignGameObjectToTracker();
        }
        trackers[index].position = position;
    }

    /// <summary>
    /// A practitioner's button; Calibrate does nothing while it is disabled or its panel is closed.
    /// </summary>
    bool Click(string button)
    {
        UIManager ui = Scene.ui;
        switch (button)
        {
            case "calibrate":
                // Calibrate is called only when the panel is active in the hierarchy and the
                // button is interactable; otherwise the click is still reported as handled.
                if (ui.calibrationPanel.activeInHierarchy && ui.calibrationPanel_button.interactable)
                {
                    ui.Calibrate();
                }
                return true;
            case "recalibrate":
                ui.OpenCalibrationPanel();
                return true;
            case "changearm":
                ui.ChangeArm();
                return true;
            case "arm-left":
            case "arm-right":
                // arm-right passes true and arm-left false.
                ui.SetArm(button == "arm-right");
                return true;
            case "quit":
                Scene.gameManager.QuitApp();
                return true;
        }
        // An unknown button name returns false, which Execute turns into the usage line.
        return false;
    }

    static string Shown(bool shown) => shown ? "shown" : "hidden";

    /// <summary>
    /// Colour is judged only by red against blue: (1, 0.5, 0) has r 1 above b 0 and reads orange,
    /// while any colour with r equal to or below b, grey included, reads blue.
    /// </summary>
    static string Line(UnityEngine.UI.Text text) => $"{text.text} ({(text.color.r > text.color.b ? "orange" : "blue")})";

    void Show()
    {
        GameManager game = Scene.gameManager;
        UIManager ui = Scene.ui;
        // The invariant culture keeps a dot with one decimal, so an angle of 30 prints as 30.0.
        CultureInfo c = CultureInfo.InvariantCulture;
        output.WriteLine($"state: {game.softwareState} {game.handDirection}");
        output.WriteLine(string.Format(c, "angle: {0:0.0} {1:0.0}", Variables.ForearmAngle, Variables.ForearmAngleUnclamped));
        output.WriteLine(string.Format(c, "elbow: target {0} off {1:0.0}", game.ElbowTargetPosition, game.CorrectElbowAngle.Value));
        // The hand line shows the target positions for the minimum and maximum forearm angles
        // Variables holds, then the hand angle offset.
        output.WriteLine(string.Format(c, "hand: min {0} max {1} off {2:0.0}", game.GetHandTargetPosition(Variables.ForearmAngleMin),
            game.GetHandTargetPosition(Variables.ForearmAngleMax), game.CorrectHandAngle.Value));
        output.WriteLine($"patient: {Scene.messages.Label.text}");
        // An inactive message panel prints as an empty practitioner line, whatever text it still
        // holds.
        output.WriteLine($"practitioner: {(ui.messagePanel.activeSelf ? ui.messagePanel_text.text : "")}");
        // The trackers text shown follows which content is active, precise or fast, while both
        // controller texts are always printed, fast first.
        bool precise = ui.preciseCalibrationContent.activeSelf;
        output.WriteLine(string.Join(" | ", new[]
        {
            "panel: " + (ui.calibrationPanel.activeSelf ? "open" : "closed") + (precise ? ", precise" : ", fast"),
            Line(precise ? ui.calibrationPanel_trackers_precise : ui.calibrationPanel_trackers),
            Line(ui.calibrationPanel_controllers),
            Line(ui.calibrationPanel_controllers_precise),
            "calibrate " + (ui.calibrationPanel_button.interactable ? "enabled" : "disabled")
        }));
        output.WriteLine($"warning: {Shown(ui.warningAngleRotation.activeSelf)}");
        output.WriteLine($"castles: {Scene.messages.scoreBoard.text}");
        output.WriteLine($"animals: {Shown(Scene.animals.activeSelf)}");
    }
}
