/*
 * Builds in code the object graph the game runs on and loads it as a new session. Load first
 * clears static state through ResetStatics and PatientManager.Reset, hooks the platform's pause
 * and play events to the log, then hands Build to Engine and steps one frame. Build creates the
 * managers and camera rig, then one method per area wires components to simple objects, through
 * public fields or, for private ones, by name through Set. The public fields keep what Host drives
 * and prints: the pose and trigger actions, controllers, UI, messages, preview and animals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Virtualis;
using Virtualis.Device.Tracker;
using Virtualis.Tools;

/// <summary>
/// The game scene, built in code as the Unity scene would hold it: every component of src/ with
/// its fields set. Art is a blank placeholder.
/// </summary>
public class Scene
{
    public Camera head;
    public GameObject leftController, rightController;
    /// <summary>
    /// Shared by both controllers' SteamVR_Behaviour_Pose, which tell hands apart by inputSource;
    /// Host switches it per hand.
    /// </summary>
    public SteamVR_Action_Pose poseAction = new SteamVR_Action_Pose();
    /// <summary>
    /// The one trigger action ControllerManager holds, which Host's trigger command sets per hand.
    /// </summary>
    public SteamVR_Action_Boolean triggerAction = new SteamVR_Action_Boolean();
    public GameManager gameManager;
    public UIManager ui;
    public MessagesManager messages;
    public ControllerManager controllers;
    public HandCrank handCrank;
    public HandCrankV2 handCrankV2;
    public CircularFeedback circularFeedback;
    public LinearFeedback linearFeedback;
    public PatientArmFeedback armFeedback;
    public PreviewManager preview;
    public CharacterVisualSide previewCharacter;
    public Camera previewCamera;
    /// <summary>
    /// Given to Capture's TextureToPNG together with previewCamera; 256 by 192 pixels with a 24-bit
    /// depth buffer.
    /// </summary>
    public RenderTexture previewTexture = new RenderTexture(256, 192, 24);
    public DropdownSample dropdownSample;
    public TMPro.TMP_Dropdown dropdown, dropdownWithPlaceholder;
    public TMPro.TextMeshProUGUI dropdownText;
    public TrackerHandler trackerHandler;
    public GameObject trackerModel;
    public CastleBuilder castle;
    public Fireworks fireworks;
    public BlockDestroyer killZone;
    public GameObject animals;
    public PathGraph pathGraph;
    /// <summary>
    /// Filled by BuildAnimals with two chickens and two bird animations.
    /// </summary>
    public List<Chicken> chickens = new List<Chicken>();
    public List<Spriteanimation> sprites = new List<Spriteanimation>();

    /// <summary>
    /// A new session: the game's and the platform's static state is reset, the scene is built
    /// and loaded, and its first frame runs. What the game tells the platform is written to log.
    /// </summary>
    public static Scene Load(TextWriter log)
    {
        // Statics are reset before anything is built, so components created in this session start
        // from initial values rather than a previous session's.
        ResetStatics(typeof(GameManager).Assembly);
        PatientManager.Reset();
        // The listeners are added after PatientManager.Reset, and write to the same writer as
        // Host's output.
        PatientManager.Communication.OnPause.AddListener(() => log.WriteLine("platform: pause"));
        PatientManager.Communication.OnPlay.AddListener(() => log.WriteLine("platform: play"));
        var scene = new Scene();
        // Build runs inside Engine.Load, then one Step runs before the scene is returned.
        Engine.Load(scene.Build);
        Engine.Step();
        return scene;
    }

    /// <summary>
    /// The game's statics start again from their initial values, as in a new run of the program.
    /// </summary>
    static void ResetStatics(Assembly assembly)
    {
        // Types with open generic parameters are skipped, since their static fields cannot be set
        // without type arguments.
        foreach (Type type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsLiteral && !f.IsInitOnly && f.FieldType.IsValueType))
            {
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
        }
        Canon.canons = new List<Canon>();
        // -1 and 30 are restored explicitly because the loop above set these value fields to 0.
        Canon.lastCanonFired = -1;
        Variables.ForearmAngle = Variables.ForearmAngleUnclamped = 30;
    }

    /// <summary>
    /// Looks up an instance field by name, public or private, on the target's runtime type;
    /// GetField returns null for a name it cannot find, and SetValue on that throws
    /// NullReferenceException, so a mistyped name stops the build.
    /// </summary>
    internal static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Make(string name, Transform parent = null, Vector3 position = default, bool active = true)
    {
        var gameObject = new GameObject(name);
        // The parent is attached before the local position is set, so the position is relative to
        // the parent, or to the world when there is none.
        if (parent != null)
        {
            gameObject.transform.SetParent(parent);
        }
        gameObject.transform.localPosition = position;
        // Activation comes last; an object made with active false stays inactive until something
        // turns it on.
        gameObject.SetActive(active);
        return gameObject;
    }

    static Transform Child(Transform parent, string name, Vector3 position = default) => Make(name, parent, position).transform;

    static Material NewMaterial(string name) => new Material { name = name };

    /// <summary>
    /// A placeholder shape: an object with a mesh renderer.
    /// </summary>
    static Transform Shape(Transform parent, string name, Vector3 position = default, Material material = null)
    {
        Transform shape = Child(parent, name, position);
        // Only a renderer is added, no collider or body, so a shape has no physical presence
        // unless the caller adds it, as CastlePart does.
        shape.gameObject.AddComponent<MeshRenderer>().material = material;
        return shape;
    }

    static AudioSource Sound(GameObject owner, string clip, float seconds)
    {
        AudioSource source = owner.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // The clip holds seconds times 44100 mono samples at 44.1 kHz, e.g. 3 seconds gives
        // 132300; playOnAwake is off, so nothing plays until game code asks.
        source.clip = AudioClip.Create(clip, (int)(seconds * 44100), 1, 44100, false);
        return source;
    }

    static Text NewText(Transform parent, string name)
    {
        Transform transform = Child(parent, name);
        // The RectTransform is added before the Text, so the UI component is placed by rect.
        transform.gameObject.AddComponent<RectTransform>();
        return transform.gameObject.AddComponent<Text>();
    }

    void Build()
    {
        gameManager = Make("GameManager").AddComponent<GameManager>();
        Make("Variables").AddComponent<Variables>();
        Make("CalibrationManager").AddComponent<CalibrationManager>();
        Make("TrackerManager").AddComponent<TrackerManager>();
        Make("Recenter").AddComponent<SteamVR_Recenter>();
        InputManager input = Make("InputManager").AddComponent<InputManager>();
        // The calibration key is C, the one Host's "key C" presses.
        Set(input, "calibrationKey", KeyCode.C);

        GameObject rig = Make("CameraRig");
        head = Make("Head", rig.transform).AddComponent<Camera>();
        // The MainCamera tag is what Camera.main looks up.
        head.gameObject.tag = "MainCamera";

        BuildControllers();
        BuildPreview();
        BuildUI();
        BuildMessages();
        BuildCanons();
        BuildCastle();
        BuildCrank();
        BuildCrankV2();
        BuildFeedbacks();
        BuildAnimals();
        // The animals root made inactive in BuildAnimals is handed to GameManager; Show prints
        // whether it is active.
        gameManager.animals = animals;

        GameObject sample = Make("DropdownSample");
        dropdownSample = sample.AddComponent<DropdownSample>();
        dropdownText = Make("Text", sample.transform).AddComponent<TMPro.TextMeshProUGUI>();
        dropdown = Make("Dropdown", sample.transform).AddComponent<TMPro.TMP_Dropdown>();
        dropdownWithPlaceholder = Make("DropdownWithPlaceholder", sample.transform).AddComponent<TMPro.TMP_Dropdown>();
        // Starts at -1, while the dropdown without placeholder keeps its default, until Host's
        // dropdown command sets both.
        dropdownWithPlaceholder.value = -1;
        Set(dropdownSample, "text", dropdownText);
        Set(dropdownSample, "dropdownWithoutPlaceholder", dropdown);
        Set(dropdownSample, "dropdownWithPlaceholder", dropdownWithPlaceholder);

        trackerModel = Make("TrackerModel");
        Shape(trackerModel.transform, "TrackerMesh");
        // The model becomes a prefab and is given to TrackerHandler below, before any tracker is
        // placed.
        Engine.MakePrefab(trackerModel);
        trackerHandler = Make("TrackerHandler").AddComponent<TrackerHandler>();
        Set(trackerHandler, "TrackerGameObject", trackerModel);
    }

    void BuildControllers()
    {
        controllers = Make("ControllerManager").AddComponent<ControllerManager>();
        controllers.action = triggerAction;
        controllers.isHandATracker = true;
        foreach (string side in new[] { "left", "right" })
        {
            // Both controllers start inactive; their pose components use the shared poseAction,
            // told apart by inputSource.
            GameObject controller = Make(side + "Controller", active: false);
            SteamVR_Behaviour_Pose pose = controller.AddComponent<SteamVR_Behaviour_Pose>();
            pose.poseAction = poseAction;
            pose.inputSource = side == "left" ? SteamVR_Input_Sources.LeftHand : SteamVR_Input_Sources.RightHand;
            Transform center = Child(controller.transform, "HandCenter");
            GameObject models = Make("HandModels", controller.transform);
            HandHider hider = controller.AddComponent<HandHider>();
            hider.side = side == "left" ? CalibrationManager.Side.Left : CalibrationManager.Side.Right;
            // Each HandHider gets a normal and a mirrored hand shape under HandModels, the object
            // ControllerManager holds as that side's HandModel.
            hider.model = Shape(models.transform, "Hand").gameObject;
            hider.modelReverse = Shape(models.transform, "MirroredHand").gameObject;
            // The ControllerManager fields are named by side, e.g. leftControllerBehaviour and
            // rightHandCenterTransform, so one loop fills both sides.
            Set(controllers, side + "ControllerBehaviour", pose);
            Set(controllers, side + "HandControllerTransform", controller.transform);
            Set(controllers, side + "HandCenterTransform", center);
            Set(controllers, side + "HandModel", models);
            if (side == "left")
            {
                leftController = controller;
            }
            else
            {
                rightController = controller;
            }
        }
    }

    void BuildPreview()
    {
        // The preview character stands 20 below the origin; its arms are at height 1.4, and the
        // preview camera sits at that height 2 ahead inside a container PreviewManager holds.
        GameObject character = Make("PreviewCharacter", position: new Vector3(0, -20, 0));
        previewCharacter = character.AddComponent<CharacterVisualSide>();
        foreach (string side in new[] { "left", "right" })
        {
            // CharacterVisualSide gets six shapes by names built from the side, such as
            // leftTracker or rightHandController.
            Set(previewCharacter, side + "CalibrationController", Shape(character.transform, side + "CalibrationController").gameObject);
            Set(previewCharacter, side + "HandController", Shape(character.transform, side + "HandController").gameObject);
            Set(previewCharacter, side + "Tracker", Shape(character.transform, side + "Tracker").gameObject);
        }
        preview = character.AddComponent<PreviewManager>();
        preview.characterVisualSide = previewCharacter;
        preview.rightArm = Shape(character.transform, "RightArm", new Vector3(0.2f, 1.4f, 0));
        preview.rightForeArm = Shape(preview.rightArm, "RightForeArm", new Vector3(0, 0, 0.3f));
        preview.leftArm = Shape(character.transform, "LeftArm", new Vector3(-0.2f, 1.4f, 0));
        preview.leftForeArm = Shape(preview.leftArm, "LeftForeArm", new Vector3(0, 0, 0.3f));
        preview.cameraContainer = Child(character.transform, "PreviewCameraContainer");
        previewCamera = Make("PreviewCamera", preview.cameraContainer, new Vector3(0, 1.4f, 2)).AddComponent<Camera>();
    }

    void BuildUI()
    {
        ui = Make("UIManager").AddComponent<UIManager>();
        ui.previewManager = preview;
        // The calibration panel starts inactive; Host's calibrate checks activeInHierarchy, so the
        // panel must be activated before that click does anything.
        ui.calibrationPanel = Make("CalibrationPanel", active: false);
        Transform panel = ui.calibrationPanel.transform;
        ui.fastCalibrationHeader = Make("FastHeader", panel);
        ui.fastCalibrationContent = Make("FastContent", panel);
        ui.fastLeftCalibrationImage = Make("FastLeftImage", ui.fastCalibrationContent.transform);
        ui.fastRightCalibrationImage = Make("FastRightImage", ui.fastCalibrationContent.transform);
        // Fast and precise content each hold texts named Trackers and Controllers; Show tells them
        // apart by the field it reads, not by name.
        ui.calibrationPanel_trackers = NewText(ui.fastCalibrationContent.transform, "Trackers");
        ui.calibrationPanel_controllers = NewText(ui.fastCalibrationContent.transform, "Controllers");
        ui.preciseCalibrationHeader = Make("PreciseHeader", panel);
        ui.preciseCalibrationContent = Make("PreciseContent", panel);
        ui.preciseLeftCalibrationImage = Make("PreciseLeftImage", ui.preciseCalibrationContent.transform);
        ui.preciseRightCalibrationImage = Make("PreciseRightImage", ui.preciseCalibrationContent.transform);
        ui.calibrationPanel_trackers_precise = NewText(ui.preciseCalibrationContent.transform, "Trackers");
        ui.calibrationPanel_controllers_precise = NewText(ui.preciseCalibrationContent.transform, "Controllers");
        ui.calibrationPanel_button = Make("CalibrateButton", panel).AddComponent<Button>();
        // The practitioner message panel starts active, the angle warning hidden.
        ui.messagePanel = Make("PractitionerMessagePanel");
        ui.messagePanel_text = NewText(ui.messagePanel.transform, "Message");
        ui.warningAngleRotation = Make("AngleWarning", active: false);
    }

    void BuildMessages()
    {
        GameObject canvasObject = Make("PatientCanvas", position: new Vector3(0, 1.5f, 2));
        messages = canvasObject.AddComponent<MessagesManager>();
        // The patient canvas stands 1.5 high and 2 ahead; its Label, inside LabelPanel, and
        // scoreBoard are what Show prints as patient and castles.
        messages.canvas = canvasObject.AddComponent<Canvas>();
        Transform labelPanel = Child(canvasObject.transform, "LabelPanel");
        labelPanel.gameObject.AddComponent<RectTransform>();
        messages.Label = NewText(labelPanel, "Label");
        messages.scoreBoard = NewText(canvasObject.transform, "ScoreBoard");
        // The curved arrow and the sustain circle start hidden.
        messages.curvedArrow = Make("CurvedArrow", active: false).AddComponent<CurvedArrow>();
        messages.curvedArrow.material = NewMaterial("Arrow");
        messages.sustainCircle = Make("SustainCircle", active: false).transform;
        messages.sustainCircleProgression = Child(messages.sustainCircle, "Progression").gameObject.AddComponent<Image>();
    }

    void BuildCanons()
    {
        // One ball, made a prefab, is shared by all four canons; its explosion clip is 88200
        // samples at 44.1 kHz, two seconds.
        GameObject ball = Make("CanonBall");
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<Canon_Ball>().explosionClip = AudioClip.Create("Explosion", 88200, 1, 44100, false);
        Engine.MakePrefab(ball);
        for (int i = 0; i < 4; i++)
        {
            // Even indices are left canons: x is -4 - i on the left and 4 + i on the right, so
            // canons 0 to 3 stand at x -4, 5, -6 and 7, all 1 high and 10 ahead.
            bool left = i % 2 == 0;
            GameObject canonObject = Make("Canon" + i, position: new Vector3(left ? -4 - i : 4 + i, 1, 10));
            Canon canon = canonObject.AddComponent<Canon>();
            canon.left = left;
            canon.canonBall = ball;
            canon.canonPoint = Child(canonObject.transform, "CanonPoint", new Vector3(0, 1, 1));
            canon.canonParticleSystem = Child(canonObject.transform, "WickSparkles").gameObject.AddComponent<ParticleSystem>();
            // The wick clip lasts three seconds, fire and reload one each.
            canon.audioSource_CannonWick = Sound(canonObject, "Wick", 3);
            canon.audioSource_CannonFire = Sound(canonObject, "Fire", 1);
            canon.audioSource_CannonReloaded = Sound(canonObject, "Reloaded", 1);
        }
    }

    /// <summary>
    /// The castle stands on a hill: its blocks stand above y 10. Each prefab is a group of
    /// destructible blocks.
    /// </summary>
    void BuildCastle()
    {
        GameObject castleObject = Make("Castle", position: new Vector3(0, 10, 80));
        castle = castleObject.AddComponent<CastleBuilder>();
        castle.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        castle.flagMaterial = NewMaterial("Flag");
        castle.brick0Material = NewMaterial("Brick0");
        castle.brick1Material = NewMaterial("Brick1");
        castle.brickBottomMaterial = NewMaterial("BrickBottom");
        castle.brickRoofMaterial = NewMaterial("BrickRoof");
        // Each material has two colour choices in the matching list.
        castle.flagColors.AddRange(new[] { Color.red, Color.blue });
        castle.brick0Colors.AddRange(new[] { new Color(0.6f, 0.6f, 0.6f), new Color(0.7f, 0.5f, 0.4f) });
        castle.brick1Colors.AddRange(new[] { new Color(0.5f, 0.5f, 0.5f), new Color(0.6f, 0.4f, 0.3f) });
        castle.brickBottomColors.AddRange(new[] { new Color(0.3f, 0.3f, 0.3f), new Color(0.4f, 0.3f, 0.2f) });
        castle.brickRoofColors.AddRange(new[] { new Color(0.5f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.5f) });
        // Part sizes are in blocks: Wall is 9 wide, 3 high and 1 deep, 27 blocks; Dungeon, 4 by 5
        // by 4, makes 80.
        castle.frontWallPrefabs.Add(CastlePart("Wall", 9, 3, 1, castle.brick0Material));
        castle.frontWallPrefabs.Add(CastlePart("HighWall", 7, 4, 1, castle.brick1Material));
        castle.towerPrefabs.Add(CastlePart("Tower", 2, 6, 2, castle.brickBottomMaterial));
        castle.dungeonPrefabs.Add(CastlePart("Dungeon", 4, 5, 4, castle.brickRoofMaterial));

        // The fireworks sit 20 above the castle's base, at the same depth.
        fireworks = Make("Fireworks", position: new Vector3(0, 30, 80)).AddComponent<Fireworks>();
        fireworks.mainParticleSystems = new List<ParticleSystem>();
        for (int i = 0; i < 2; i++)
        {
            ParticleSystem system = Child(fireworks.transform, "Firework" + i).gameObject.AddComponent<ParticleSystem>();
            // Both systems get a start lifetime of 1.5 seconds.
            system.main.startLifetime = 1.5f;
            fireworks.mainParticleSystems.Add(system);
        }
        fireworks.launchSource = Sound(fireworks.gameObject, "Launch", 1);
        fireworks.boomSource = Sound(fireworks.gameObject, "Boom", 1);
        fireworks.victorySource = Sound(fireworks.gameObject, "Victory", 3);

        GameObject zone = Make("KillZone", position: new Vector3(0, -2, 50));
        // The box is 400 by 2 by 400 centred at (0, -2, 50), so it spans y -3 to -1, x -200 to 200
        // and z -150 to 250.
        zone.AddComponent<BoxCollider>().size = new Vector3(400, 2, 400);
        killZone = zone.AddComponent<BlockDestroyer>();
    }

    static GameObject CastlePart(string name, int width, int height, int depth, Material material)
    {
        GameObject part = Make(name);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int z = 0; z < depth; z++)
                {
                    // Blocks are 2 units, so x steps by 2 and is centred: width 9 gives x -8 to 8;
                    // y is 2y + 1, putting the lowest block's bottom at 0; z runs 0, 2, 4 and so
                    // on.
                    Transform block = Shape(part.transform, "Block", new Vector3(2 * x - width + 1, 2 * y + 1, 2 * z), material);
                    // Every block carries the Destructible tag, a 2-unit box collider and its own
                    // Rigidbody, so each is a separate physics body.
                    block.gameObject.tag = "Destructible";
                    block.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
                    block.gameObject.AddComponent<Rigidbody>();
                }
            }
        }
        Engine.MakePrefab(part);
        return part;
    }

    void BuildCrank()
    {
        GameObject root = Make("HandCrank");
        handCrank = root.AddComponent<HandCrank>();
        // Everything hangs under Mirror in one chain: RotationPivot, then DistancePivot with the
        // base and ElbowHeightPivot; that holds the elbow gear and ElbowRotationPivot, which holds
        // ElbowLength and HandPositionPivot.
        Transform mirror = Child(root.transform, "Mirror");
        handCrank.handcrank_vertical = Shape(mirror, "Vertical").gameObject;
        handCrank.rotationPivot = Child(mirror, "RotationPivot");
        handCrank.distancePivot = Child(handCrank.rotationPivot, "DistancePivot");
        handCrank.baseRotationPivot = Child(handCrank.distancePivot, "BaseRotationPivot");
        handCrank.baseSupport = Shape(handCrank.baseRotationPivot, "BaseSupport");
        handCrank.elbowHeightPivot = Child(handCrank.distancePivot, "ElbowHeightPivot");
        handCrank.elbowGearRotationPivot = Shape(handCrank.elbowHeightPivot, "ElbowGear");
        handCrank.elbowRotationPivot = Child(handCrank.elbowHeightPivot, "ElbowRotationPivot");
        handCrank.elbowLengthPivot = Shape(handCrank.elbowRotationPivot, "ElbowLength");
        handCrank.handPositionPivot = Child(handCrank.elbowRotationPivot, "HandPositionPivot");
        handCrank.beltMaterial = NewMaterial("Belt");
        // The elbow and hand feedback objects sit under the pivots they belong to, each with an
        // effect shape as child.
        handCrank.elbowPositionFeedback = Shape(handCrank.elbowHeightPivot, "ElbowFeedback").gameObject;
        handCrank.elbowPositionFeedbackEffect = Shape(handCrank.elbowPositionFeedback.transform, "ElbowFeedbackEffect");
        handCrank.handPositionFeedback = Shape(handCrank.handPositionPivot, "HandFeedback").gameObject;
        handCrank.handPositionFeedbackEffect = Shape(handCrank.handPositionFeedback.transform, "HandFeedbackEffect");
    }

    void BuildCrankV2()
    {
        GameObject root = Make("HandCrankV2");
        handCrankV2 = root.AddComponent<HandCrankV2>();
        handCrankV2.groundBase = Shape(root.transform, "GroundBase");
        handCrankV2.heightBase = Shape(root.transform, "HeightBase");
        handCrankV2.elbowHolder = Shape(root.transform, "ElbowHolder");
        handCrankV2.elbowIndicator = Shape(handCrankV2.elbowHolder, "ElbowIndicator");
        handCrankV2.elbowIndicatorEffect = Shape(handCrankV2.elbowIndicator, "ElbowIndicatorEffect");
        handCrankV2.forearmBase = Shape(handCrankV2.elbowHolder, "ForearmBase");
        handCrankV2.gearReverse = Shape(handCrankV2.forearmBase, "GearReverse");
        // Along the forearm in z from ForearmBase: middle at 0.1, handle at 0.3, and the handle
        // indicator 0.05 beyond the handle, 0.35 in all.
        handCrankV2.forearmMiddle = Shape(handCrankV2.forearmBase, "ForearmMiddle", new Vector3(0, 0, 0.1f));
        handCrankV2.handle = Shape(handCrankV2.forearmBase, "Handle", new Vector3(0, 0, 0.3f));
        handCrankV2.handleIndicator = Shape(handCrankV2.handle, "HandleIndicator", new Vector3(0, 0, 0.05f));
        handCrankV2.handleIndicatorEffect = Shape(handCrankV2.handleIndicator, "HandleIndicatorEffect");
        handCrankV2.beltMaterial = NewMaterial("BeltV2");
    }

    void BuildFeedbacks()
    {
        // The bound and cursor materials are shared by both feedbacks.
        Material inactive = NewMaterial("InactiveBound"), active = NewMaterial("ActiveBound");
        Material cursor = NewMaterial("Cursor"), overBounds = NewMaterial("CursorOverBounds");

        GameObject circular = Make("CircularFeedback", position: new Vector3(0, 1.2f, 1.5f));
        circularFeedback = circular.AddComponent<CircularFeedback>();
        // Each cursor is a holder with a mesh child; .parent takes the holder back from Shape, so
        // the feedback moves the holder and the mesh follows.
        circularFeedback.minCursor = Shape(Child(circular.transform, "Min"), "MinMesh").parent;
        circularFeedback.maxCursor = Shape(Child(circular.transform, "Max"), "MaxMesh").parent;
        circularFeedback.cursor = Shape(Child(circular.transform, "Cursor"), "CursorMesh").parent;
        circularFeedback.inactiveBoundMaterial = inactive;
        circularFeedback.activeBoundMaterial = active;
        circularFeedback.cursorMaterial = cursor;
        circularFeedback.cursorOverboundsMaterial = overBounds;

        GameObject linear = Make("LinearFeedback", position: new Vector3(0, 0.8f, 1.5f));
        linearFeedback = linear.AddComponent<LinearFeedback>();
        // The linear bounds stand 1.8 to either side of its centre.
        linearFeedback.minCursor = Shape(Child(linear.transform, "Min", new Vector3(-1.8f, 0, 0)), "MinMesh").parent;
        linearFeedback.maxCursor = Shape(Child(linear.transform, "Max", new Vector3(1.8f, 0, 0)), "MaxMesh").parent;
        linearFeedback.cursor = Shape(Child(linear.transform, "Cursor"), "CursorMesh").parent;
        linearFeedback.inactiveBoundMaterial = inactive;
        linearFeedback.activeBoundMaterial = active;
        linearFeedback.cursorMaterial = cursor;
        linearFeedback.feedbackFire = Shape(linear.transform, "Fire").gameObject;
        linearFeedback.feedbackBall = Shape(linear.transform, "Ball").gameObject;

        GameObject markers = Make("ArmDebug");
        armFeedback = markers.AddComponent<PatientArmFeedback>();
        // A separate boolean action, not the trigger action Host sets, so trigger commands do not
        // reach it.
        armFeedback.debugAction = new SteamVR_Action_Boolean();
        armFeedback.debug_shoulder = Shape(markers.transform, "Shoulder");
        armFeedback.debug_elbow = Shape(markers.transform, "Elbow");
        armFeedback.debug_hand = Shape(markers.transform, "Hand");
        armFeedback.debug_elbowtracker = Shape(markers.transform, "ElbowTracker");
        armFeedback.debug_handtracker = Shape(markers.transform, "HandTracker");
    }

    /// <summary>
    /// Chickens walk a small graph of paths: border points on the edges of the field, inner
    /// crossings, and a one-way loop through the north point. Birds fly overhead.
    /// </summary>
    void BuildAnimals()
    {
        // The whole animal group starts inactive until something activates it.
        animals = Make("Animals", active: false);
        pathGraph = Make("PathGraph", animals.transform).AddComponent<PathGraph>();
        Point NewPoint(string name, float x, float z, bool border)
        {
            Point point = Make(name, pathGraph.transform, new Vector3(x, 0, z)).AddComponent<Point>();
            point.border = border;
            return point;
        }
        // Border points are West (-15, 20), East (15, 20), North (0, 35) and South (2, 8);
        // crossings A (-5, 20) and B (5, 22) are inner, all at ground height 0.
        Point west = NewPoint("West", -15, 20, true), east = NewPoint("East", 15, 20, true);
        Point north = NewPoint("North", 0, 35, true), south = NewPoint("South", 2, 8, true);
        Point a = NewPoint("CrossingA", -5, 20, false), b = NewPoint("CrossingB", 5, 22, false);
        // West, A, B and East form a two-way line with South joined both ways to B; A to North and
        // North to B are the Direction.AB links.
        pathGraph.links.Add(new PathGraph.Link(west, a, PathGraph.Link.Direction.Both));
        pathGraph.links.Add(new PathGraph.Link(a, b, PathGraph.Link.Direction.Both));
        pathGraph.links.Add(new PathGraph.Link(b, east, PathGraph.Link.Direction.Both));
        pathGraph.links.Add(new PathGraph.Link(a, north, PathGraph.Link.Direction.AB));
        pathGraph.links.Add(new PathGraph.Link(north, b, PathGraph.Link.Direction.AB));
        pathGraph.links.Add(new PathGraph.Link(south, b, PathGraph.Link.Direction.Both));
        for (int i = 0; i < 2; i++)
        {
            // Two chickens share the graph, each with an Animator and a Path on it, set to follow
            // the path.
            GameObject chickenObject = Make("Chicken" + i, animals.transform);
            Chicken chicken = chickenObject.AddComponent<Chicken>();
            chicken.animator = chickenObject.AddComponent<Animator>();
            chicken.path = chickenObject.AddComponent<Path>();
            chicken.path.graph = pathGraph;
            chicken.followPath = true;
            chickens.Add(chicken);
        }
        for (int i = 0; i < 2; i++)
        {
            // The flocks sit 15 high and 60 ahead, at x -30 and -10.
            Transform flock = Child(animals.transform, "Birds" + i, new Vector3(-30 + 20 * i, 15, 60));
            GameObject bird = Make("Bird", flock);
            bird.AddComponent<SpriteRenderer>();
            Spriteanimation animation = bird.AddComponent<Spriteanimation>();
            animation.displacement = 0.5f;
            // Each bird gets four sprites named Bird0 to Bird3, with a displacement of 0.5.
            animation.sprites.AddRange(Enumerable.Range(0, 4).Select(n => new Sprite { name = "Bird" + n }));
            bird.AddComponent<SpriteRotation>();
            sprites.Add(animation);
        }
    }
}
