/*
 * Builds a playable game scene in code and then drives it. Build first resets process-wide state.
 * It then makes the camera, the day-night controller, the sound and finally the UI pages with the
 * game core, in that order, because the last step hands the camera transforms made first to the
 * core's follow controller. Every object starts inactive and is switched on only once its fields
 * and listeners are set. Step advances the engine loop in fixed frames, and Status reads the page,
 * level text, progress scale, sun colour and active traffic cars back as one line.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Scripts.Behaviours;
using Scripts.Components;
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Models;
using Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scene Unity would load, built in code: objects, components, the inspector's field values
    /// and the event wiring. Each object is wired while inactive and then activated, as a loaded scene
    /// is awoken only once its fields are set.
    /// </summary>
    internal sealed class GameScene
    {
        /// <summary>
        /// Length of one simulated frame; at 1/30 s, Step(1f) runs 30 frames.
        /// </summary>
        public const float Frame = 1f / 30f;

        public GameCore Core;
        public PageController Pages;
        public NatureController Nature;
        public SoundController Sound;
        public PlayProgressView PlayProgress;
        public PseudoProgressView PseudoProgress;
        public TextFieldComponent RewardText;
        public TextFieldComponent CarsLeft;
        public Transform Container;
        public Transform CameraAnchor;
        public Transform CameraTarget;
        /// <summary>
        /// Score carried by the latest reward event, written by a listener added in
        /// BuildPagesAndCore; it stays 0 until a reward fires.
        /// </summary>
        public float LastScore;
        /// <summary>
        /// Every value the load controller's ProgressHandler reports, in order; the host prints the
        /// list after the first frame.
        /// </summary>
        public readonly List<float> Loading = new List<float>();

        public static GameScene Build()
        {
            // NewProcess must run before any object is made. BuildCamera must also run before
            // BuildPagesAndCore, which reads CameraAnchor and CameraTarget.
            NewProcess();
            Application.isPlaying = true;
            var scene = new GameScene();
            scene.BuildCamera();
            scene.BuildNature();
            scene.BuildSound();
            scene.BuildPagesAndCore();
            return scene;
        }

        /// <summary>
        /// Leaves nothing of an earlier scene built in this process: the engine's objects and the
        /// game's static state start as in a new run.
        /// </summary>
        internal static void NewProcess()
        {
            EngineLoop.Reset();
            // Reflection reaches the two private static executors on UnityEnvironment and clears
            // every list held in their private instance fields, so nothing an earlier scene
            // registered with them remains; fields that are not lists are skipped by the as-cast.
            foreach (var name in new[] {"UpdateExecutor", "LateUpdateExecutor"})
            {
                var executor = typeof(UnityEnvironment).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                foreach (var field in executor.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    (field.GetValue(executor) as System.Collections.IList)?.Clear();
                }
            }

            // These statics outlive any one scene in the process, so they go back to their start
            // values and a second Build begins at goal 0 and pseudo level 0.
            GameCore.GlobalGoal = 0;
            PseudoProgressView.PseudoLevel = 0;
            PseudoProgressView.RestoreRealLevel = default;
        }

        public void Step(float seconds)
        {
            // Whole frames of Frame seconds run until the requested time is covered. The 1E-4
            // slack keeps float drift in the running sum from adding a frame when seconds is a
            // whole multiple of Frame. A remainder shorter than a frame still costs a full frame:
            // 0.05 s runs two frames (at 0 and at 0.0333, both below 0.0499). Zero or negative
            // seconds run none.
            for (var time = 0f; time < seconds - 1E-4f; time += Frame)
            {
                EngineLoop.Step(Frame);
            }
        }

        private static GameObject Make(string name, Transform parent = null, bool rect = false)
        {
            // rect asks for a RectTransform, which the UI objects need.
            var gameObject = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // The object is inactive before any component is added, so components do not wake
            // before the caller has set their fields; the caller activates it.
            gameObject.SetActive(false);
            // With worldPositionStays false, local values are kept under the new parent; a null
            // parent leaves the object at the root.
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        /// <summary>
        /// Sets a serialized field, private ones included, as the inspector would.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            FieldInfo info = null;
            // The walk goes up through base types because GetField with these flags does not
            // return private fields declared on a base class. The field must exist somewhere in
            // the chain, or info stays null and SetValue throws.
            for (; info == null && type != null; type = type.BaseType)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            info.SetValue(target, value);
        }

        /// <summary>
        /// Unlike Set, only the runtime type itself is searched, and only non-public fields, so the
        /// field must be non-public and declared on that exact class.
        /// </summary>
        private static T Get<T>(object target, string field) =>
            (T) target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        private void BuildCamera()
        {
            Screen.SetResolution(1080, 1920, true);
            // The camera hangs under CameraAnchor at a fixed local offset, 50 up and 30 back,
            // tilted 59 degrees down, so moving the anchor moves the view; CameraTarget is a
            // separate root object.
            CameraAnchor = Make("CameraAnchor").transform;
            var camera = Make("Main Camera", CameraAnchor);
            // Camera.main finds the camera by this tag.
            camera.tag = "MainCamera";
            camera.transform.localPosition = new Vector3(0f, 50f, -30f);
            camera.transform.localRotation = Quaternion.Euler(59f, 0f, 0f);
            camera.AddComponent<Camera>().fieldOfView = 60f;
            camera.SetActive(true);
            CameraTarget = Make("CameraTarget").transform;
            // Activating the anchor last brings the already active camera into the hierarchy with
            // its Camera component configured.
            CameraAnchor.gameObject.SetActive(true);
        }

        private void BuildNature()
        {
            var sun = Make("Sun").AddComponent<Light>();
            sun.gameObject.SetActive(true);
            Nature = Make("Nature").AddComponent<NatureController>();
            Nature.Time = 60f;
            Nature.Sun = sun;
            // Four sun settings of colour and rotation; only the last two set EnableLight.
            Nature.SunSettings = new[]
            {
                new SunConfig {Color = new Color(1f, 0.96f, 0.84f), Rotation = new Vector3(50f, -30f, 0f)},
                new SunConfig {Color = new Color(1f, 0.6f, 0.3f), Rotation = new Vector3(10f, -30f, 0f)},
                new SunConfig {EnableLight = true, Color = new Color(0.2f, 0.25f, 0.5f), Rotation = new Vector3(-30f, -30f, 0f)},
                new SunConfig {EnableLight = true, Color = new Color(0.5f, 0.45f, 0.6f), Rotation = new Vector3(-5f, -30f, 0f)}
            };
            Nature.MaterialSettings = new[]
            {
                new MaterialSettings
                {
                    // One material with two check points, each setting only _Color; the Select
                    // turns the two colours into one check point apiece.
                    Material = new Material("Sky"),
                    CheckPoints = new[] {new Color(0.5f, 0.8f, 1f), new Color(0.1f, 0.1f, 0.3f)}
                        .Select(x => new MaterialCheckPoint {Properties = new List<MaterialProperty> {new MaterialProperty {Key = "_Color", Color = x}}})
                        .ToList()
                }
            };
            Nature.gameObject.SetActive(true);
        }

        /// <summary>
        /// A mono, non-streamed clip at 44.1 kHz whose length in samples is seconds × 44100,
        /// truncated; for example, 1.5 s gives 66150 samples.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int) (seconds * 44100), 1, 44100, false);

        private void BuildSound()
        {
            var toggles = Make("SoundButtons", null, true);
            var soundToggle = Make("SoundToggle", toggles.transform, true).AddComponent<Toggle>();
            var musicToggle = Make("MusicToggle", toggles.transform, true).AddComponent<Toggle>();
            var gameObject = Make("Sound");
            Sound = gameObject.AddComponent<SoundController>();
            // Two sources sit on one object; Status reports the clip of _Source as the music.
            Sound._Source = gameObject.AddComponent<AudioSource>();
            Sound._SFX = gameObject.AddComponent<AudioSource>();
            Sound.Menu = new[] {Clip("menu", 24f)};
            Sound.InGame = new[] {Clip("drive-1", 20f), Clip("drive-2", 20f)};
            Sound.LevelDone = new[] {Clip("level-done", 2f)};
            Sound.GameOver = new[] {Clip("game-over", 12f)};
            Sound.Binding = new[]
            {
                new SoundConfig {Event = PlayEvent.CarIdle, Source = Clip("idle", 1f), Limit = 3},
                new SoundConfig {Event = PlayEvent.CarDrive, Source = Clip("drive", 1.5f), Limit = 3},
                new SoundConfig {Event = PlayEvent.CarBreak, Source = Clip("brake", 1f), Limit = 2},
                new SoundConfig {Event = PlayEvent.CarCrash, Source = Clip("crash", 2f), Limit = 2}
            };
            // The controller keeps both toggles, and each toggle's change calls back into it, so
            // setting isOn (as the host's sound and music commands do) reaches Sound.Sound or
            // Sound.Music.
            Sound.soundToggle = soundToggle;
            Sound.musicToggle = musicToggle;
            soundToggle.onValueChanged.AddListener(Sound.Sound);
            musicToggle.onValueChanged.AddListener(Sound.Music);
            // The toggles and their parent are active before the controller's object is, so they
            // are already live when it wakes.
            soundToggle.gameObject.SetActive(true);
            musicToggle.gameObject.SetActive(true);
            toggles.SetActive(true);
            gameObject.SetActive(true);
        }

        private static RawImage Image(string name, Transform parent)
        {
            // Active at once, this element shows in the hierarchy only when its parent chain is
            // activated later.
            var image = Make(name, parent, true).AddComponent<RawImage>();
            image.gameObject.SetActive(true);
            return image;
        }

        private static TextMeshProUGUI Text(string name, Transform parent)
        {
            var text = Make(name, parent, true).AddComponent<TextMeshProUGUI>();
            text.gameObject.SetActive(true);
            return text;
        }

        private PageBehaviour Page(string name, Transform canvas, PageType type)
        {
            // The page is registered with the core's PageController under its type. The page
            // object stays inactive here; nothing in this class activates it.
            var page = Make(name, canvas, true).AddComponent<PageBehaviour>();
            Pages.reference.Add(new Page {Type = type, GameObject = page.gameObject});
            return page;
        }

        private void BuildPagesAndCore()
        {
            var canvas = Make("Canvas", null, true).transform;
            var core = Make("GameCore");
            // GameCore is added to an inactive object and its private _pageController is read at
            // once. That controller must therefore already exist when AddComponent returns, or the
            // Page calls below throw.
            Core = core.AddComponent<GameCore>();
            Pages = Get<PageController>(Core, "_pageController");
            Page("MenuPage", canvas, PageType.MENU);
            var hud = Page("GamePage", canvas, PageType.GAME).transform;
            Page("GameOverPage", canvas, PageType.GAMEOVER);

            // These three colours are shared by both progress views.
            var complete = new Color(0.2f, 0.8f, 0.3f);
            var unComplete = new Color(0.6f, 0.6f, 0.6f);
            var background = new Color(0.1f, 0.1f, 0.1f);

            PlayProgress = Make("PlayProgress", hud, true).AddComponent<PlayProgressView>();
            PlayProgress.progressLine = Image("ProgressLine", PlayProgress.transform);
            PlayProgress.backgroundImage = Image("Background", PlayProgress.transform);
            PlayProgress.startImage = Image("Start", PlayProgress.transform);
            PlayProgress.finishImage = Image("Finish", PlayProgress.transform);
            (PlayProgress.completeColor, PlayProgress.unCompleteColor, PlayProgress.backgroundColor) = (complete, unComplete, background);
            PlayProgress._currentLevelTexfField = Text("CurrentLevel", PlayProgress.transform);
            PlayProgress._nextLevelTexfField = Text("NextLevel", PlayProgress.transform);
            // The line starts at zero width; Status prints its x scale as the progress.
            PlayProgress.progressLine.transform.localScale = new Vector3(0f, 1f, 1f);

            PseudoProgress = Make("PseudoProgress", hud, true).AddComponent<PseudoProgressView>();
            PseudoProgress.progressLine = Image("PseudoLine", PseudoProgress.transform);
            PseudoProgress.backgroundImage = Image("Background", PseudoProgress.transform);
            PseudoProgress.startImage = Image("Start", PseudoProgress.transform);
            PseudoProgress.finishImage = Image("Finish", PseudoProgress.transform);
            (PseudoProgress.completeColor, PseudoProgress.unCompleteColor, PseudoProgress.backgroundColor) = (complete, unComplete, background);
            PseudoProgress.PseudoStep = 3;
            // Dividers is an active 600×24 container, while Divider, carrying a DOTweenAnimation,
            // stays inactive here and is handed to the view as deliver.
            var dividers = Make("Dividers", PseudoProgress.transform, true);
            ((RectTransform) dividers.transform).sizeDelta = new Vector2(600f, 24f);
            dividers.SetActive(true);
            PseudoProgress.DeliverContainer = dividers;
            var divider = Make("Divider", PseudoProgress.transform, true);
            divider.AddComponent<DOTweenAnimation>();
            PseudoProgress.deliver = divider;
            PseudoProgress._currentLevelTexfField = Text("PseudoLevel", PseudoProgress.transform);
            PseudoProgress._nextLevelTexfField = Text("PseudoNextLevel", PseudoProgress.transform);

            CarsLeft = Make("CarsLeft", hud, true).AddComponent<TextFieldComponent>();
            CarsLeft.TextField = Text("Text", CarsLeft.transform);
            var reward = Make("Reward", hud, true).AddComponent<RewardMediator>();
            RewardText = Make("RewardText", reward.transform, true).AddComponent<TextFieldComponent>();
            RewardText.TextField = Text("Text", RewardText.transform);
            // Two listeners share the reward event: one shows the score, the other records it for
            // Status; combo and near are ignored here.
            reward.RewardHandler.AddListener((score, combo, near) => RewardText.ShowText(score));
            reward.RewardHandler.AddListener((score, combo, near) => LastScore = score);

            var session = Make("Session", hud).AddComponent<GameSessionMediator>();
            // The session's events fan out: the remaining car count feeds both the pseudo progress
            // view and the CarsLeft text, while progress and level go to the play progress view.
            session.StartGoal.AddListener(PseudoProgress.StartGoal);
            session.LeftCars.AddListener(PseudoProgress.UpdateCars);
            session.LeftCars.AddListener(left => CarsLeft.ShowText(left));
            session.Progress.AddListener(PlayProgress.ProgressHandler);
            session.CurrentLevel.AddListener(PlayProgress.CurrentLevelHandler);

            // Activation comes only after all fields and listeners are in place, so none of these
            // wakes half wired.
            foreach (var item in new Component[] {PlayProgress, PseudoProgress, CarsLeft, RewardText, reward, session})
            {
                item.gameObject.SetActive(true);
            }

            Container = Make("Container").transform;
            Container.gameObject.SetActive(true);
            // The follow controller is read from the core like the page controller, and its
            // private fields get the camera transforms made in BuildCamera.
            var follow = Get<FollowController>(Core, "_cameraFollowController");
            Set(follow, "_anchor", CameraAnchor);
            Set(follow, "_staticAnchor", CameraTarget);
            Set(follow, "_followSpeed", 3f);
            Set(follow, "_duration", 1f);
            var load = Get<LoadController>(Core, "_loadController");
            load.loadAllLevels = true;
            // Each reported load progress value is appended to Loading.
            load.ProgressHandler.AddListener(Loading.Add);
            Set(Core, "_gameDesignConfig", new GameDesignConfig
            {
                CarScore = 10, NearDistance = 8f, NearMultiplier = 2f, InfinityLevelSpeedUp = 0.1f,
                ComboMultiplier = new[] {1.5f, 2f, 3f}, MaxSpeed = 14f, ComboTimeout = 4f
            });
            // The core's private links are set before its object is activated.
            Set(Core, "_gameSessionMediator", session);
            Set(Core, "_rewardMediator", reward);
            Set(Core, "_pseudoProgressView", PseudoProgress);
            Core.container = Container;
            // The core is activated last, so everything it reads on waking is in place.
            canvas.gameObject.SetActive(true);
            core.SetActive(true);
        }

        /// <summary>
        /// The name of PageController.current's enum value, such as MENU.
        /// </summary>
        public string PageName => Pages.current.ToString();

        /// <summary>
        /// The status line, read from the scene.
        /// </summary>
        public string Status()
        {
            var sun = Nature.Sun.color;
            // Counts every engine object that is active in the hierarchy and carries a
            // TrafficCarModel.
            var cars = EngineLoop.Objects.Count(x => x.activeInHierarchy && x.GetComponent<TrafficCarModel>() != null);
            // The music shows as the clip name only while _Source is playing a clip, else "-".
            var music = Sound._Source.isPlaying && Sound._Source.clip != null ? Sound._Source.clip.name : "-";
            // The invariant culture keeps "." as the decimal point, so the line reads the same on
            // every machine.
            return string.Format(CultureInfo.InvariantCulture,
                "t={0:F1} page={1} level={2} progress={3:F2} left={4} reward={5} score={6} music={7} sun={8:F2},{9:F2},{10:F2} night={11} cars={12}",
                Time.time, PageName, Blank(PlayProgress._currentLevelTexfField.text),
                PlayProgress.progressLine.transform.localScale.x, Blank(CarsLeft.TextField.text),
                Blank(RewardText.TextField.text), LastScore, music, sun.r, sun.g, sun.b,
                Nature.dayNightProvider.IsNight.ToString().ToLowerInvariant(), cars);
        }

        /// <summary>
        /// Null or empty text shows as "-", so each field stays one word in the status line.
        /// </summary>
        private static string Blank(string text) => string.IsNullOrEmpty(text) ? "-" : text;
    }
}
