/*
 * Builds each of the game's scenes in code: Register hands every builder to SceneManager under its
 * name constant, and each builder creates the scene's objects and fills their serialized fields by
 * name through the Wiring helpers. Most builders start with BuildCommon for the event system,
 * input, music, overlay and settings objects. They then add a LevelManager and, where a level is
 * played, BuildEffects; the loading scene and the in-level UI scene skip BuildCommon. Order
 * matters wherever a step reads what an earlier one made, such as a Get after an AutoWire, or
 * GameObject.Find after BuildEffects.
 */
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.LevelEditor;
using Evtenix.QuibleSphere.Managers.MainMenu;
using Evtenix.QuibleSphere.Other;
using Evtenix.QuibleSphere.UI;
using Evtenix.QuibleSphere.UI.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Game.Wiring;

namespace Host.Game {

    /// <summary>
    /// The game's scenes, registered by name: each builder creates what the scene file would hold.
    /// </summary>
    internal static class Scenes {

        /// <summary>
        /// Scene names double as the registration keys and as the arguments to Scene(...) when one
        /// scene's field points at another, so a name must match in both places.
        /// </summary>
        public const string Loading = "Loading", MainMenu = "MainMenu", Game = "Game", GameUI = "GameUI",
            LevelEditor = "LevelEditor", Trailer = "Trailer", LoadSceneTester = "LoadSceneTester";

        /// <summary>
        /// Only registers the builders; none runs here, each is called later with the name it was
        /// registered under.
        /// </summary>
        public static void Register() {
            SceneManager.RegisterScene(Loading, BuildLoading);
            SceneManager.RegisterScene(MainMenu, BuildMainMenu);
            SceneManager.RegisterScene(Game, BuildGame);
            SceneManager.RegisterScene(GameUI, BuildGameUI);
            SceneManager.RegisterScene(LevelEditor, BuildLevelEditor);
            SceneManager.RegisterScene(Trailer, BuildTrailer);
            SceneManager.RegisterScene(LoadSceneTester, BuildLoadSceneTester);
        }

        /// <summary>
        /// A root object with no parent, made with the same third argument that the UI helpers
        /// pass; the overlay, settings and editor canvases all come from here under their own
        /// names.
        /// </summary>
        private static Transform Canvas(string name = "Canvas") {
            return Wiring.Object(name, null, true).transform;
        }

        /// <summary>
        /// Returns a T the new object already carries if Wiring.Object gave it one, else adds one,
        /// so no second T is ever added.
        /// </summary>
        private static T UI<T>(string name, Transform parent) where T : Component {
            GameObject go = Wiring.Object(name, parent, true);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// The first scene: its loading screen is pointed at the main menu, and AutoWire fills the
        /// screen's other fields.
        /// </summary>
        private static void BuildLoading() {
            var loading = Add<StartLoadingScreen>("Loading Screen", Canvas());
            Set(loading, "m_SceneToLoad", Scene(MainMenu));
            AutoWire(loading);
        }

        /// <summary>
        /// What every scene holds once: the event system, and the objects that then stay for the
        /// whole run (input, music, settings, bug reporter, achievement notification).
        /// </summary>
        private static void BuildCommon() {
            // Created once per scene that calls BuildCommon; the in-level UI scene skips it.
            Add<EventSystem>("EventSystem");

            GameObject input = Wiring.Object("Input Manager");
            // Rewired's input manager takes its map data from the game assets before
            // GameInputManager is added beside it.
            input.AddComponent<Rewired.InputManager>().userData = GameAssets.InputData;
            var gameInput = input.AddComponent<GameInputManager>();
            // On macOS the runtime modifier is Command; the editor's help text reads
            // GameInputManager.ModifierKey when it is built.
            Set(gameInput, "m_OSXRuntimeModifierKey", KeyCode.LeftCommand);
            // Held as object so that, should ControllerDesign be a value type, every Set below
            // writes into the same boxed copy, which the cast on the array line then unboxes.
            object design = new GameInputManager.ControllerDesign();
            Set(design, "m_Template", GameAssets.GamepadTemplate);
            string[] glyphs = { "m_LeftStick", "m_RightStick", "m_ActionBottomRow1", "m_ActionBottomRow2", "m_ActionTopRow1", "m_ActionTopRow2",
                "m_LeftShoulder", "m_LeftTrigger", "m_RightShoulder", "m_RightTrigger", "m_Center1", "m_Center2",
                "m_Dpad", "m_DpadCross", "m_DpadUp", "m_DpadRight", "m_DpadDown", "m_DpadLeft" };
            // Each of the 18 glyph fields gets the name ChildName derives from the field itself.
            foreach(string glyph in glyphs) Set(design, glyph, ChildName(glyph));
            Set(gameInput, "m_ControllerDesigns", new[] { (GameInputManager.ControllerDesign)design });
            AutoWire(gameInput);

            GameObject music = Wiring.Object("Music");
            var musicEntity = music.AddComponent<MusicEntity>();
            // Looped and routed to the music mixer group, so the music mix is what the settings'
            // music volume acts on.
            var musicAudio = UI<AudioSource>("Music Audio", music.transform);
            musicAudio.outputAudioMixerGroup = GameAssets.MusicMix;
            musicAudio.loop = true;
            Set(musicEntity, "m_MusicAudio", musicAudio);
            // The ticking source is a second child with no mixer group set here.
            Set(musicEntity, "m_TickingAudio", UI<AudioSource>("Ticking Audio", music.transform));

            Transform overlay = Canvas("Overlay");
            // Set hands back the component it wrote to, so the reporter is created, keyed to F12
            // and kept in one line.
            var bugReporter = Set(Add<BugReporter>("Bug Reporter", overlay), "m_ReportKey", KeyCode.F12);
            RectTransform box = UI<RectTransform>("BoxRect", bugReporter.transform);
            // The box is set first, then AutoWire fills the reporter's remaining fields from
            // objects under that box.
            AutoWire(Set(bugReporter, "m_BoxRect", box), box);
            var notification = Add<AchievementNotification>("Achievement Notification", overlay);
            Set(notification, "m_AchievementSettings", GameAssets.AchievementSettings);
            RectTransform notificationBox = UI<RectTransform>("NotificationBox", notification.transform);
            // Same pattern as the bug reporter: the named box first, then the notification's other
            // fields wired from under it.
            AutoWire(Set(notification, "m_NotificationBox", notificationBox), notificationBox);

            var settings = Add<SettingsManager>("Settings", Canvas("Settings Canvas"));
            Set(settings, "m_MasterMix", GameAssets.MasterMix);
            Set(settings, "m_MusicMix", GameAssets.MusicMix);
            Set(settings, "m_EffectsMix", GameAssets.EffectsMix);
            // A post-processing profile made at run time with Bloom as its only added setting,
            // handed to the settings manager.
            var effects = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
            effects.AddSettings<UnityEngine.Rendering.PostProcessing.Bloom>();
            Set(settings, "m_Effects", effects);
            RectTransform view = UI<RectTransform>("Settings View", settings.transform);
            Set(settings, "m_SettingsView", view);
            // Every row template below is made under this list inside the settings view.
            Transform list = Wiring.Object("List", view, true).transform;
            foreach(string template in new[] { "m_HeaderPrefab", "m_TogglePrefab", "m_DropdownPrefab", "m_SliderPrefab", "m_ButtonPrefab" }) {
                // The component added is of the type the SettingsManager field declares, found by
                // reflection, so each template matches its field.
                var component = Wiring.Object(ChildName(template), list, true).AddComponent(Field(typeof(SettingsManager), template).FieldType);
                // Templates whose type is in the game's own assembly get their fields wired; any
                // other type only gets a Text child.
                if(component.GetType().Assembly == typeof(GameProgress).Assembly) {
                    // A row's label lies on its control, so the control is found by what it says.
                    AutoWire(component, component.transform, "m_Toggle", "m_Dropdown", "m_Slider");
                    // The first Selectable in the row, inactive ones included; the row's remaining
                    // fields are wired from under it, or from the row when it has none.
                    Selectable control = component.GetComponentInChildren<Selectable>(true);
                    AutoWire(component, control != null ? control.transform : component.transform);
                } else UI<TMPro.TextMeshProUGUI>("Text", component.transform);
                Set(settings, template, component);
            }
            // The controller remapping section sits in the settings view beside the list, with a
            // Headers holder made before it is wired.
            var remapping = UI<SettingsRemapControllers>("Remapping", view);
            Set(remapping, "m_Headers", Wiring.Object("Headers", remapping.transform, true).transform);
            AutoWire(remapping);
            Set(settings, "m_Remapping", remapping);
            Set(settings, "m_BackButton", UI<Button>("BackButton", view));
            // Hidden until a menu opens it.
            view.gameObject.SetActive(false);
        }

        /// <summary>
        /// The main menu scene: common objects, a level and camera rig behind the menu, then the
        /// menu manager with its buttons, panels and dialog.
        /// </summary>
        private static void BuildMainMenu() {
            BuildCommon();

            var level = Add<LevelManager>("Level");
            Set(level, "m_ObjectList", Prefabs.ObjectList);
            // The rig is built under a fresh Camera Holder object; the menu is later handed the
            // rig's parent transform.
            CameraController rig = Prefabs.CameraRig(Wiring.Object("Camera Holder").transform, true);

            Transform canvas = Canvas();
            // The menu manager lives on the canvas object itself rather than on a child.
            var menu = canvas.gameObject.AddComponent<MainMenuManager>();
            Set(menu, "m_LevelSettings", GameAssets.LevelSettings);
            Set(menu, "m_LevelList", GameAssets.LevelList);
            Set(menu, "m_GameScene", Scene(Game));
            Set(menu, "m_LevelEditorScene", Scene(LevelEditor));
            Set(menu, "cameraHolder", rig.transform.parent);
            Set(menu, "m_TransistionTime", 0.5f);
            Set(menu, "m_FadeTime", 0.5f);

            RectTransform main = UI<RectTransform>("Main", canvas);
            Set(menu, "m_Main", main);
            RectTransform start = UI<RectTransform>("StartButtons", main);
            Set(menu, "m_StartButtons", start);
            // Seven start buttons, each named by ChildName from its field and placed directly
            // under StartButtons.
            foreach(string button in new[] { "m_PlayButton", "m_StatisticsButton", "m_CreateLevelsButton", "m_CreditsButton", "m_SettingsButton", "m_PrivacyButton", "m_QuitButton" }) {
                Set(menu, button, UI<Button>(ChildName(button), start));
            }
            RectTransform play = UI<RectTransform>("PlayButtons", main);
            Set(menu, "m_PlayButtons", play);
            // The continue and challenges buttons each sit under their own holder object, unlike
            // the other play buttons, which sit directly under PlayButtons.
            Set(menu, "m_ContinueButton", UI<Button>("ContinueButton", Wiring.Object("Continue", play, true).transform));
            Set(menu, "m_NewGameButton", UI<Button>("NewGameButton", play));
            Set(menu, "m_SelectLevelButton", UI<Button>("SelectLevelButton", play));
            Set(menu, "m_ChallengesButton", UI<Button>("ChallengesButton", Wiring.Object("Challenges", play, true).transform));
            Set(menu, "m_CustomLevelsButton", UI<Button>("CustomLevelsButton", play));
            Set(menu, "m_PlayBackButton", UI<Button>("PlayBackButton", play));

            Panel<PatchNotes>(menu, "m_PatchNotes", canvas);
            Panel<Credits>(menu, "m_Credits", canvas);
            var stats = Panel<StatisticsPanel>(menu, "m_Stats", canvas);
            // Gives the stats toolbar two tabs, named AchievementsTab and StatsTab by Options.
            Options(stats, "m_Toolbar", "Achievements", "Stats");
            Set(stats, "m_ChallengeSettings", GameAssets.ChallengeSettings);
            Set(stats, "m_AchievementSettings", GameAssets.AchievementSettings);
            var collector = new AchievementBox.AchievementProgress();
            // One progress achievement: ACH_100_POINTS tracks STAT_POINTS_COLLECTED up to 100;
            // each Set returns the object, so the three calls nest.
            Set(Set(Set(collector, "m_AchievementID", "ACH_100_POINTS"), "m_StatName", "STAT_POINTS_COLLECTED"), "m_MaxStat", 100);
            Set(stats, "m_ProgressAchievements", new[] { collector });
            Set(Panel<SelectLevel>(menu, "m_SelectLevel", canvas), "m_LevelList", GameAssets.LevelList);
            var challenges = Set(Panel<ChallengesPanel>(menu, "m_Challenges", canvas), "m_ChallengeSettings", GameAssets.ChallengeSettings);
            // Label writes into the first TMP text under each button, so these buttons must
            // already hold one after the panel is wired.
            Label(challenges, "m_ContinueChallengeButton", "Continue");
            Label(challenges, "m_PlayChallengeButton", "Play");
            // The workshop box, the offline box and the info box each hold their own UI.
            var customLevels = UI<CustomLevels>("CustomLevels", canvas);
            // Wires just the three boxes first, because the next three calls read them with Get
            // and search under each one.
            AutoWire(customLevels, customLevels.transform, "m_SteamBox", "m_NonSteamBox", "m_InfoBox");
            // Fields found under the workshop box; the casts require the box fields to hold
            // GameObjects.
            AutoWire(customLevels, ((GameObject)Get(customLevels, "m_SteamBox")).transform, "m_Toolbar", "m_WorkshopButton", "m_SteamErrorText",
                "m_LoadingCircle", "m_PageText", "m_PreviousPageButton", "m_NextPageButton", "m_BackButton");
            AutoWire(customLevels, ((GameObject)Get(customLevels, "m_NonSteamBox")).transform, "m_NonSteamWorkshopButton", "m_NonSteamBackButton", "m_NoLevelsText");
            // With no field names given, the info box fills whatever remains.
            AutoWire(customLevels, ((GameObject)Get(customLevels, "m_InfoBox")).transform);
            // Registered through the non-generic Panel overload, since the object already exists.
            Panel(menu, "m_CustomLevels", customLevels);
            // Spaces are removed from tab names, so "My Levels" gives MyLevelsTab.
            Options(customLevels, "m_Toolbar", "Subscribed", "My Levels", "Browse");
            // The offline entries play as soon as they are listed: their template is clickable.
            ((WorkshopLevelButton)Get(customLevels, "m_NonSteamWorkshopButton")).isClickable = true;

            // The dialog's overlay button, found after AutoWire, gets an Image so it has a
            // graphic.
            var dialog = UI<DialogWindow>("DialogWindow", canvas);
            AutoWire(dialog);
            ((Button)Get(dialog, "m_Overlay")).gameObject.AddComponent<Image>();
            Set(menu, "m_DialogWindow", dialog);
            // The menu's own wiring runs last, after every field above has been set.
            AutoWire(menu);
        }

        /// <summary>
        /// The level being played: the game controller, the level's objects, the camera, pools and
        /// effects. It loads the in-level UI scene beside it.
        /// </summary>
        private static void BuildGame() {
            // A game level: common objects, a level manager, a root camera rig, the game
            // controller, then the shared effects.
            BuildCommon();

            var level = Add<LevelManager>("Level");
            Set(level, "m_ObjectList", Prefabs.ObjectList);
            // The rig is built without a parent and then detached to the scene root.
            Prefabs.CameraRig(null, false).transform.SetParent(null);

            var game = Add<RuntimeGameController>("Game Controller");
            Set(game, "m_PlayerPrefab", Prefabs.PlayerPrefab);
            Set(game, "m_LevelSettings", GameAssets.LevelSettings);
            Set(game, "m_LevelList", GameAssets.LevelList);
            Set(game, "m_MainMenuScene", Scene(MainMenu));
            Set(game, "m_GameUIScene", Scene(GameUI));
            // Converted from string to the ObscuredString type the field expects.
            Set(game, "m_CheckpointReplacement", (CodeStage.AntiCheat.ObscuredTypes.ObscuredString)"blank_block");

            BuildEffects();
        }

        /// <summary>What the game scene and the editor's play share: particles, the ground grid, the replay recorder, the cannon balls.</summary>
        private static void BuildEffects() {
            // Four particle systems, each on its own child named by ChildName from its field.
            var particles = Add<ParticleManager>("Particles");
            foreach(string field in new[] { "m_DeathParticles", "m_PointPickup", "m_JumpPickup", "m_JumpParticles" }) {
                Set(particles, field, Wiring.Object(ChildName(field), particles.transform).AddComponent<ParticleSystem>());
            }
            GameObject grid = Wiring.Object("Ground Grid");
            // The blank material serves as the grid renderer's material and as both the normal and
            // the editor material.
            grid.AddComponent<MeshRenderer>().sharedMaterial = Prefabs.BlankMaterial;
            var groundGrid = grid.AddComponent<GroundGrid>();
            Set(groundGrid, "m_NormalMaterial", Prefabs.BlankMaterial);
            Set(groundGrid, "m_LevelEditorMaterial", Prefabs.BlankMaterial);
            Add<ReplayManager>("Replay Manager");
            Set(Add<CannonBallPool>("Cannon Balls"), "m_CannonPoolPrefab", Prefabs.CannonBallPrefab);
        }

        /// <summary>
        /// The in-level UI: the HUD, the end menu and the pause menu.
        /// </summary>
        private static void BuildGameUI() {
            // No BuildCommon here: the game and editor scenes load this one beside them, and they
            // already hold the common objects.
            Transform canvas = Canvas("Game UI");
            var ui = canvas.gameObject.AddComponent<RuntimeUIManager>();
            Set(ui, "m_LevelSettings", GameAssets.LevelSettings);
            var main = UI<CanvasGroup>("Main", canvas);
            Set(ui, "m_Main", main);
            GameObject end = Wiring.Object("EndMenu", canvas, true);
            Set(ui, "m_EndMenu", end);
            // The end menu's fields are searched under EndMenu; m_VoteBox must be found here,
            // because the next line reads it.
            AutoWire(ui, end.transform, "m_EndBackground", "m_EndBox", "m_EndTimeText", "m_EndDeathsText", "m_EndReplayButton", "m_EndMenuButton",
                "m_EndNextButton", "pointsGoalLabel", "m_PointsGoalIcon", "m_TimeGoalIcon", "m_DeathsGoalIcon", "m_Leaderboards", "m_VoteBox");
            // Vote buttons are found inside the vote box, then everything left of the manager is
            // wired from Main.
            AutoWire(ui, ((RectTransform)Get(ui, "m_VoteBox")).transform, "m_VoteUpButton", "m_VoteDownButton", "m_SkipButton");
            AutoWire(ui, main.transform);

            var pause = UI<PauseManager>("Pause", canvas);
            Set(pause, "m_MusicMix", GameAssets.MusicMix);
            Set(pause, "m_ChallengeSettings", GameAssets.ChallengeSettings);
            RectTransform view = UI<RectTransform>("PauseView", pause.transform);
            // The pause view is created and set first, and the pause manager's other fields are
            // wired from under it.
            AutoWire(Set(pause, "m_PauseView", view), view);
        }

        /// <summary>
        /// The level editor: the editor with its modes and play controller, its camera, its UI
        /// and windows. It loads the in-level UI scene beside it for test plays.
        /// </summary>
        private static void BuildLevelEditor() {
            // Editor scene: common objects, level and effects, then the grid made hittable, the
            // editor with its modes, its camera and its UI.
            BuildCommon();

            var level = Add<LevelManager>("Level");
            Set(level, "m_ObjectList", Prefabs.ObjectList);
            BuildEffects();
            // The grid is the floor the build mode places on: raycasts hit its top at y 0, nothing
            // collides with it.
            GameObject grid = GameObject.Find("Ground Grid");
            // Must run after BuildEffects, since Find looks up the grid by the name BuildEffects
            // gave it.
            grid.layer = Prefabs.GridLayer;
            // A 1000 by 1 by 1000 box centred at y -0.5 spans y -1 to 0, so its top face lies at y
            // 0.
            grid.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
            grid.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
            // Turns off the grid layer's collisions with all 32 layers, its own included.
            for(int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(Prefabs.GridLayer, layer);

            GameObject editorObject = Wiring.Object("Level Editor");
            var editor = editorObject.AddComponent<Evtenix.QuibleSphere.LevelEditor.LevelEditor>();
            Set(editor, "m_GameUIScene", Scene(GameUI));
            Set(editor, "m_SnapSettings", new Evtenix.QuibleSphere.LevelEditor.LevelEditor.LevelEditorSnapSettings());
            Set(editor, "m_XAxisColor", Color.red);
            Set(editor, "m_YAxisColor", Color.green);
            Set(editor, "m_ZAxisColor", Color.blue);
            Set(editor, "m_Handle1", Wiring.Object("Handle 1").AddComponent<LevelEditorHandles>());
            Set(editor, "m_Handle2", Wiring.Object("Handle 2").AddComponent<LevelEditorHandles>());
            // all clears only the Ignore Raycast layer's bit; objects also clears the grid's bit.
            // Were those layers 2 and 8, all would clear bit 2, and objects would clear bits 2 and
            // 8.
            int all = ~(1 << Prefabs.IgnoreRaycastLayer), objects = all & ~(1 << Prefabs.GridLayer);
            // Build mode's m_BuildHitLayer can hit the grid; its m_AllHitLayer gets the mask
            // without the grid.
            Set(Set(editorObject.AddComponent<BuildMode>(), "m_BuildHitLayer", (LayerMask)all), "m_AllHitLayer", (LayerMask)objects);
            Set(editorObject.AddComponent<EditMode>(), "m_HitLayer", (LayerMask)objects);
            // Bridge mode is given the item id "bridge" and, like edit mode, a mask that skips the
            // grid.
            Set(Set(editorObject.AddComponent<BridgeMode>(), "m_BridgeID", "bridge"), "m_HitLayer", (LayerMask)objects);
            var play = editorObject.AddComponent<LevelEditorGameController>();
            // The play controller gets a freshly built rig, left without a parent, as its camera
            // setup.
            Set(play, "m_CameraSetupPrefab", Prefabs.CameraRig(null, false));
            Set(play, "m_PlayerPrefab", Prefabs.PlayerPrefab);
            Set(play, "m_LevelSettings", GameAssets.LevelSettings);

            GameObject cameraObject = Wiring.Object("Editor Camera");
            cameraObject.tag = "MainCamera";
            // Ten up and ten back from the origin, pitched 40 degrees down towards it.
            cameraObject.transform.position = new Vector3(0f, 10f, -10f);
            cameraObject.transform.eulerAngles = new Vector3(40f, 0f, 0f);
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<LevelEditorCamera>();
            cameraObject.AddComponent<LevelEditorGL>();

            Transform canvas = Canvas("Editor UI");
            var ui = canvas.gameObject.AddComponent<LevelEditorUI>();
            Set(ui, "m_Music", UI<AudioSource>("Music", canvas));
            // Must come before the loop below, which reads m_MainObject and the twelve controls
            // from fields this call fills.
            AutoWire(ui);
            // The main object holds the editor's own controls, hidden while a level is played.
            Transform mainObject = ((GameObject)Get(ui, "m_MainObject")).transform;
            // Each control is moved under the main object with its local layout kept, so hiding
            // that object hides all twelve.
            foreach(string field in new[] { "m_NewLevelButton", "m_SaveLevelButton", "m_LoadLevelButton", "m_PublishLevelButton", "m_PropertiesButton",
                "m_PlayLevelButton", "m_HelpButton", "m_GridSizeField", "m_MainMenuButton", "m_EditorModeToolbar", "m_ItemBox", "m_Inspector" }) {
                ((Component)Get(ui, field)).transform.SetParent(mainObject, false);
            }
            // Looked up among the canvas's children, inactive ones included, after the controls
            // are moved.
            var itemBox = ui.GetComponentInChildren<LevelEditorItemBox>(true);
            Set(itemBox, "m_PreviewCamera", Wiring.Object("Preview Camera", canvas).AddComponent<Camera>());
            ((Component)Get(itemBox, "m_ItemTemplate")).gameObject.AddComponent<Button>();
            // Tabs BuildTab, EditTab and BridgeTab, in the same order as the modes' key bindings 1
            // 2 3.
            Options(ui, "m_EditorModeToolbar", "Build", "Edit", "Bridge");
            var help = ui.GetComponentInChildren<HelpWindow>(true);
            // Read once while the scene is built, so the help text names the modifier key of this
            // platform.
            string modifier = GameInputManager.ModifierKey.ToString();
            UI<TMPro.TextMeshProUGUI>("HelpText", help.transform).text = "1 2 3: build, edit, bridge mode\nLeft click: place or select; middle click: remove; E Q: turn"
                + "\nRight drag with W A S D E Q: fly; Alt + left drag: orbit; wheel or Alt + right drag: dolly; F: focus"
                + "\nDelete: delete; " + modifier + " + D: duplicate; = -: grid size\n" + modifier + " + N S O P: new, save, open, properties; Escape: stop playing";
            // Each window's overlay is a full-screen button whose image dims the scene.
            foreach(LevelEditorWindow window in ui.GetComponentsInChildren<LevelEditorWindow>(true)) {
                ((Component)Get(window, "m_Overlay")).gameObject.AddComponent<Image>();
            }
        }

        /// <summary>
        /// The trailer: a level with the player, every cannon firing when the player enters the
        /// event trigger. The player plays back the first level's replay when one has been saved.
        /// </summary>
        private static void BuildTrailer() {
            // Trailer scene: a level, a root camera rig, the effects, the trailer component, a
            // player, and a trigger box.
            BuildCommon();
            var level = Add<LevelManager>("Level");
            Set(level, "m_ObjectList", Prefabs.ObjectList);
            Prefabs.CameraRig(null, false).transform.SetParent(null);
            BuildEffects();
            var trailer = Add<Evtenix.QuibleSphere.Other.Trailer>("Trailer");
            // The level comes from the text that Text returns for Levels/level_1.json.
            Set(trailer, "m_LevelToLoad", Text("Levels/level_1.json"));
            PlayerStats player = Prefabs.PlayerPrefab;
            // Looked for under Application.dataPath; when the file is absent, the shared player
            // prefab is used as it is.
            string replay = System.IO.Path.Combine(Application.dataPath, "Replays", "replay0.json");
            if(System.IO.File.Exists(replay)) {
                // The player with the replay is a prefab of this scene only: it sleeps under an
                // inactive object and goes with the scene.
                GameObject replayPrefab = Wiring.Object("Replay Player Prefab");
                replayPrefab.SetActive(false);
                // The copy is made under the inactive holder, so it stays inactive, and the shared
                // prefab stays untouched when its replay is set.
                player = UnityEngine.Object.Instantiate(player, replayPrefab.transform);
                Set(player.GetComponent<PlayerController>(), "m_Replay", new TextAsset(System.IO.File.ReadAllBytes(replay)));
            }
            // Whichever player was chosen above, the stock prefab or the copy with the replay.
            Set(trailer, "m_PlayerPrefab", player.gameObject);
            GameObject trigger = Wiring.Object("Event Trigger");
            trigger.transform.position = new Vector3(0f, 1f, 4f);
            var box = trigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Centred at (0, 1, 4), the box spans x -3 to 3, y 0 to 2 and z 3.5 to 4.5.
            box.size = new Vector3(6f, 2f, 1f);
            trigger.AddComponent<Evtenix.QuibleSphere.Other.EventTrigger>();
        }

        /// <summary>A scene whose Space key loads the main menu.</summary>
        private static void BuildLoadSceneTester() {
            // Only the common objects and the tester; its scene field names the main menu.
            BuildCommon();
            Set(Add<global::LoadSceneTester>("Load Scene Tester"), "scene", Scene(MainMenu));
        }

        /// <summary>Gives a toolbar its option buttons, labelled.</summary>
        private static void Options(Component owner, string field, params string[] labels) {
            // The toolbar must already be in the owner's field, so Options runs after that owner
            // has been wired.
            var toolbar = (Evtenix.HertzLib.UI.Toolbar)Get(owner, field);
            foreach(string label in labels) {
                // Each option is a button named after its label without spaces plus Tab, with a
                // Text child showing the label, added in the order given.
                Button option = UI<Button>(label.Replace(" ", "") + "Tab", toolbar.transform);
                UI<TMPro.TextMeshProUGUI>("Text", option.transform).text = label;
                toolbar.Options.Add(option);
            }
        }

        /// <summary>Writes a button's label.</summary>
        private static void Label(Component owner, string field, string text) {
            ((Button)Get(owner, field)).GetComponentInChildren<TMPro.TextMeshProUGUI>().text = text;
        }

        /// <summary>
        /// A main menu panel: its object is its view, holding its own UI.
        /// </summary>
        private static T Panel<T>(MainMenuManager menu, string field, Transform canvas) where T : MainMenuPanel {
            // Makes the panel object under the canvas, named by ChildName from the menu field,
            // then registers it.
            return Panel(menu, field, UI<T>(ChildName(field), canvas));
        }

        /// <summary>
        /// A panel's view is its own transform; it is then stored in the menu's field, and its
        /// remaining fields are wired, the wired panel being returned.
        /// </summary>
        private static T Panel<T>(MainMenuManager menu, string field, T panel) where T : MainMenuPanel {
            Set(panel, "m_PanelView", panel.transform);
            Set(menu, field, panel);
            return AutoWire(panel);
        }
    }
}
