/*
 * Builds in code what the game's scenes hold, then turns typed commands into frames, input and
 * button presses. The managers and the in-game scene are each filled in under an inactive root and
 * then activated, so their behaviours wake with every field already set. One Engine.Step then
 * sends Start. AddButton records each button with its action under a command name, and Press looks
 * it up there. Execute maps "run", "drag", "key" and "press" onto Engine.Step, the static Input
 * fields and these actions, and "status" onto Status.
 */
using System;
using System.Collections.Generic;
using Pritavel.SocialUtility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Builds in code what the game's scene files hold: the persistent managers, then the in-game scene
/// with every field set as in the scene, activated at once as a scene load does. Then it turns typed
/// commands into frames, input and button presses.
/// </summary>
public class GameHost
{
    public const string NoAdsProduct = "com.pritavel.pushnroll_noads";
    private const string Usage = "usage: run N | drag DX DY [FRAMES] | press NAME | key escape | status";
    private static readonly Vector3 screenCentre = new Vector3(540f, 960f, 0f);

    public DataManager data;
    public SoundManager sound;
    public IngameManager manager;
    public IngameUIManager ui;
    public OptionControl option;
    public Text fpsText;
    /// <summary>
    /// Keyed by the name given to AddButton. A second button with the same name replaces the first
    /// entry.
    /// </summary>
    private readonly Dictionary<string, (Button button, Action action)> buttons = new Dictionary<string, (Button, Action)>();

    /// <summary>
    /// The test stages go into DataManager's inspector fields (0: a random stage part).
    /// </summary>
    public GameHost(int _testStage1 = 0, int _testStage2 = 0)
    {
        GameObject managers = Make("managers", null);
        // Inactive while the test stages and the clips are set, so DataManager and SoundManager
        // only wake at SetActive(true) below and see those values there.
        managers.SetActive(false);
        data = Make("DataManager", managers.transform).AddComponent<DataManager>();
        data.testStage_1 = _testStage1;
        data.testStage_2 = _testStage2;
        GameObject soundObject = Make("SoundManager", managers.transform);
        // The AudioSource is added before SoundManager, so it is already on the object when
        // SoundManager wakes.
        soundObject.AddComponent<AudioSource>();
        sound = soundObject.AddComponent<SoundManager>();
        sound.IngameBGMs = new[] { new AudioClip { name = "ingame_bgm", length = 60f } };
        sound.FxSounds = new[] { new AudioClip { name = "button", length = 0.2f } };
        Make("MultiPlatformSocial", managers.transform).AddComponent<MultiPlatformSocial>();
        managers.SetActive(true);

        GameObject holder = Make("prefabs", null);
        holder.SetActive(false);
        GameObject scene = Make("Ingame", null);
        // The scene stays inactive until every reference below is wired, so no behaviour in it
        // wakes with a field still unset.
        scene.SetActive(false);
        Transform root = scene.transform;

        manager = Make("IngameManager", root).AddComponent<IngameManager>();
        manager.baseSpeed = 20f;

        manager.ballCtrl = Make("ball", root, new Vector3(0f, 1f, 0f)).AddComponent<BallControl>();
        Rigidbody body = manager.ballCtrl.gameObject.AddComponent<Rigidbody>();
        body.useGravity = false;
        manager.ballCtrl.gameObject.AddComponent<BoxCollider>();
        manager.ballCtrl.moveDrag = 10f;
        manager.ballCtrl.throwDrag = 6f;
        manager.ballCtrl.particle = Make("particle", manager.ballCtrl.transform);
        Make("trail", manager.ballCtrl.transform).AddComponent<TrailMove>();

        manager.camCtrl = Make("camera", root, new Vector3(0f, 8f, -10f)).AddComponent<CameraControl>();

        // objects and manager.objCtrl name the same ObjectControl.
        ObjectControl objects = manager.objCtrl = Make("ObjectControl", root).AddComponent<ObjectControl>();
        objects.objParent = Make("objects", root, new Vector3(0f, 0f, 10f)).transform;
        // The block materials reach ObjectControl through the out argument.
        objects.blockPrefabs = BlockPrefabs.Make(holder.transform, out objects.blockMaterial);
        objects.start = Make("start", root, new Vector3(0f, 0f, 5f)).transform;
        objects.end = Make("end", root, new Vector3(0f, 0f, 190f)).transform;
        objects.best = Make("best", root, new Vector3(0f, 0f, 25f)).transform;
        objects.milestone = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            objects.milestone[i] = Make("milestone" + (i + 1), root).transform;
        }
        objects.startGuide = Make("startGuide", root, new Vector3(0f, 0f, 12f)).transform;
        objects.startGuide.gameObject.AddComponent<TextMesh>().text = "SWIPE TO START";
        // With the box centred on the object, it spans x from -30 to 30, y from -31 to -29 and z
        // from -110 to 290 below the scene root.
        BoxCollider eraser = Make("BlockEraser", root, new Vector3(0f, -30f, 90f)).AddComponent<BoxCollider>();
        eraser.size = new Vector3(60f, 2f, 400f);
        eraser.gameObject.AddComponent<BlockEraser>();

        BuildUI(root);
        // Activating the root wakes the whole scene at once. The single Step that follows sends
        // Start to each live behaviour before any FixedUpdate or Update.
        scene.SetActive(true);
        Engine.Step();
    }

    private void BuildUI(Transform _root)
    {
        // ui and manager.uiManager name the same IngameUIManager.
        ui = manager.uiManager = Make("UI", _root).AddComponent<IngameUIManager>();
        Transform canvas = ui.transform;

        GameObject blindObject = Make("blind", canvas);
        // The blind starts hidden, so GameOverBlind and the continue and restart buttons under it
        // wake only when the blind is first shown.
        blindObject.SetActive(false);
        blindObject.AddComponent<CanvasGroup>();
        GameOverBlind blind = ui.blind = blindObject.AddComponent<GameOverBlind>();
        blind.stageText = Make("stage", blindObject.transform).AddComponent<Text>();
        blind.countText = Make("count", blindObject.transform).AddComponent<Text>();
        blind.blindFadeTime = 0.5f;
        blind.continueBtn = AddButton("continue", blindObject.transform, manager.ADContinueBtnAction);
        // The continue button's Image sits on the button's own object.
        blind.continueBack = blind.continueBtn.gameObject.AddComponent<Image>();
        blind.enableBackSpr = new Sprite { name = "continue_enable" };
        blind.disableBackSpr = new Sprite { name = "continue_disable" };
        AddButton("restart", blindObject.transform, manager.RestartBtnAction);

        ui.dieWhite = Make("dieWhite", canvas).AddComponent<Image>();
        ui.dieWhite.gameObject.SetActive(false);

        GameObject ready = Make("ready", canvas);
        ready.AddComponent<CanvasGroup>();
        ui.readyUI = ready.AddComponent<ReadyUI>();
        ui.readyUI.help = Make("help", ready.transform).AddComponent<RectTransform>();

        ui.progress = Make("progress", canvas).AddComponent<ProgressBar>();
        ui.progress.barImg = Make("bar", ui.progress.transform).AddComponent<Image>();
        ui.progress.currentStage = Make("current", ui.progress.transform).AddComponent<Text>();
        ui.progress.nextStage = Make("next", ui.progress.transform).AddComponent<Text>();

        ui.dragToStart = Make("dragToStart", canvas).AddComponent<DragToStart>();
        fpsText = Make("fps", canvas).AddComponent<Text>();
        fpsText.gameObject.AddComponent<FPSDisplay>();

        // The Image is added to the mute button's object, and Status reports its sprite's name.
        ui.soundIconImg = AddButton("mute", canvas, ui.MuteBtnAction).gameObject.AddComponent<Image>();
        ui.soundOnSpr = new Sprite { name = "sound_on" };
        ui.soundOffSpr = new Sprite { name = "sound_off" };
        // The lambda reads the option field only when pressed, so it may refer to the
        // OptionControl that this same statement assigns.
        option = AddButton("option", canvas, () => option.MuteBtnAction()).gameObject.AddComponent<OptionControl>();
        option.muteIcon = new[] { Make("soundOnIcon", option.transform), Make("mutedIcon", option.transform) };

        CodelessIAPStoreListener store = CodelessIAPStoreListener.Instance;
        // The field name is used as it stands.
        ui.noAdsEanableBtn = AddButton("noads", canvas, () => ui.SetActiveNoAdsPopup(true)).gameObject;
        ui.noAdsDisableBtn = Make("noAdsDisable", canvas);
        // Restore and buy go through the codeless IAP listener, with IngameUIManager's methods as
        // the result callbacks.
        ui.restoreBtn = AddButton("restore", canvas, () => store.RestoreTransactions(ui.RestoreFinished)).gameObject;
        ui.noadsPopup = Make("noadsPopup", canvas);
        ui.noadsPopup.SetActive(false);
        AddButton("buy", ui.noadsPopup.transform, () => store.InitiatePurchase(NoAdsProduct, ui.NoAdsBuySuccess, ui.NoAdsBuyFailed));
        AddButton("close", ui.noadsPopup.transform, () => ui.SetActiveNoAdsPopup(false));

        AddButton("achievements", canvas, manager.TestButton);
        AddButton("prev", canvas, manager.LoadPrevStage);
        AddButton("next", canvas, manager.LoadNextStage);
    }

    /// <summary>
    /// The parent is set before the local position, so _localPosition is relative to _parent, or to
    /// the scene when _parent is null.
    /// </summary>
    public static GameObject Make(string _name, Transform _parent, Vector3 _localPosition = default(Vector3))
    {
        GameObject made = new GameObject(_name);
        made.transform.parent = _parent;
        made.transform.localPosition = _localPosition;
        return made;
    }

    private Button AddButton(string _command, Transform _parent, Action _action)
    {
        Button button = Make(_command, _parent).AddComponent<Button>();
        buttons[_command] = (button, _action);
        return button;
    }

    public void Execute(string _line)
    {
        // Program never passes a blank line, so words[0] exists.
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "run":
                    Run(int.Parse(words[1]));
                    break;
                case "drag":
                    // With no fourth word the drag lasts 10 frames.
                    Drag(float.Parse(words[1]), float.Parse(words[2]), words.Length > 3 ? int.Parse(words[3]) : 10);
                    break;
                case "press":
                    Press(words[1]);
                    break;
                case "key":
                    // The key is added to Input before one frame is stepped, so scripts read it
                    // during that frame.
                    Input.keysDown.Add(Enum.Parse<KeyCode>(words[1], true));
                    Engine.Step();
                    break;
                case "status":
                    Console.WriteLine(Status());
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is KeyNotFoundException)
        {
            Console.WriteLine(Usage);
        }
    }

    public void Run(int _frames)
    {
        // A count of zero or less steps no frame.
        for (int i = 0; i < _frames; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// Presses at the screen's centre, moves by _dx,_dy over _frames frames and releases; the first
    /// move begins a UI drag, which reaches DragToStart while it is active.
    /// </summary>
    public void Drag(float _dx, float _dy, int _frames)
    {
        Input.mouseHeld = true;
        Input.mousePosition = screenCentre;
        Engine.Step();
        // "drag 0 300" with 10 frames moves the pointer up 30 per frame and steps 12 frames in
        // all: one press at the centre, ten moves and one release. With 0 frames the loop is
        // skipped, so the division is never reached and only the press and release frames run.
        for (int i = 1; i <= _frames; i++)
        {
            Input.mousePosition = screenCentre + new Vector3(_dx, _dy, 0f) * ((float)i / _frames);
            // OnBeginDrag is sent once, on the first move and before that frame's step, and only
            // while DragToStart is shown.
            if (i == 1 && ui.dragToStart.gameObject.activeInHierarchy)
            {
                ui.dragToStart.OnBeginDrag(new PointerEventData());
            }
            Engine.Step();
        }
        Input.mouseHeld = false;
        Engine.Step();
    }

    /// <summary>
    /// A button acts only while it is shown and interactable.
    /// </summary>
    public void Press(string _name)
    {
        (Button button, Action action) = buttons[_name];
        // An unknown name has already thrown KeyNotFoundException, which Execute answers with the
        // usage.
        if (button.gameObject.activeInHierarchy && button.interactable)
        {
            action();
        }
        else
        {
            Console.WriteLine(_name + " is not shown");
        }
    }

    public string Status()
    {
        ObjectControl objects = manager.objCtrl;
        int blocks = 0;
        // Only lines whose own object is active are counted, and each of their children counts as
        // one block.
        for (int i = 0; i < objects.objParent.childCount; i++)
        {
            Transform line = objects.objParent.GetChild(i);
            if (line.gameObject.activeSelf) blocks += line.childCount;
        }
        // "option" reads the first mute icon, and "continue" shows whether the continue button is
        // interactable.
        return string.Format("stage {0} | ready {1} | blind {2} | popup {3} | progress {4:F2} | count {5} | continue {6} | sound {7} | option {8} | noads button {9} | owned button {10} | ball {11} | camera {12} | timeScale {13} | blocks {14}",
            manager.curStage, Shown(ui.readyUI.gameObject), Shown(ui.blind.gameObject), Shown(ui.noadsPopup),
            ui.progress.barImg.fillAmount, ui.blind.countText.text, ui.blind.continueBtn.interactable ? "usable" : "off",
            ui.soundIconImg.sprite.name, option.muteIcon[0].activeSelf ? "sound_on" : "muted", Shown(ui.noAdsEanableBtn),
            Shown(ui.noAdsDisableBtn), manager.ballCtrl.transform.position, manager.camCtrl.transform.position, Time.timeScale, blocks);
    }

    private static string Shown(GameObject _object)
    {
        // Uses activeInHierarchy, so an object that is active itself but sits under an inactive
        // parent reads "hidden".
        return _object.activeInHierarchy ? "shown" : "hidden";
    }
}
