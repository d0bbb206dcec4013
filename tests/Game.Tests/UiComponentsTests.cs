/*
 * Builds single UI components and controllers by hand in a fresh process, drives them through
 * events or simulated time, and checks what they show. This covers the open page, the progress
 * bars and level labels fed by a session, reward popups, timed hiding and screen following, banner
 * sizing, sliding panels, enable triggers, colour loops and brake effects. Many tests create a
 * GameObject inactive, so fields and listeners are set before its enable logic runs.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Example;
using Scripts.Behaviours;
using Scripts.Components;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Events;
using Scripts.Models;
using Scripts.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The pages, the HUD and the small components, each placed in a scene and run.
    /// </summary>
    public class UiComponentsTests
    {
        /// <summary>
        /// Adds a RectTransform at creation so UI components get one. Parenting without keeping
        /// world position puts a child at its parent's local origin, and a null parent leaves the
        /// object at the root.
        /// </summary>
        private static T Make<T>(string name, Transform parent = null) where T : Component
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.transform.SetParent(parent, false);
            return gameObject.AddComponent<T>();
        }

        private static void Step(float seconds) => Stage.Step(seconds);

        [Fact]
        public void PageControllerOpensOnePageAtATimeAndCloses()
        {
            GameScene.NewProcess();
            var pages = new PageController {reference = new List<Page>()};
            // The game over page gets no PageBehaviour, so the controller must still show and hide
            // a page that lacks one.
            foreach (var (type, paged) in new[] {(PageType.MENU, true), (PageType.GAME, true), (PageType.GAMEOVER, false)})
            {
                var page = new GameObject(type.ToString());
                if (paged) page.AddComponent<PageBehaviour>();
                pages.reference.Add(new Page {Type = type, GameObject = page});
            }

            pages.Validate();
            string Active() => string.Join(",", pages.reference.Where(x => x.GameObject.activeSelf).Select(x => x.Type));
            // Each Open must leave only the requested page active, whichever page was open before.
            // Closing the current page leaves none active and current at NONE.
            pages.Open(PageType.MENU);
            var menu = Active();
            pages.Open(PageType.GAMEOVER);
            var over = Active();
            pages.Open(PageType.GAME);
            var game = Active();
            pages.Close(PageType.GAME);

            Assert.Equal(new[] {"MENU", "GAMEOVER", "GAME", ""}, new[] {menu, over, game, Active()});
            Assert.Equal(PageType.NONE, pages.current);
        }

        [Fact]
        public void SessionMediatorFeedsThePseudoAndPlayProgressViews()
        {
            var scene = Stage.Bare();
            // The mediator is a private field of the core, so it is read by reflection to feed it
            // a session without any gameplay.
            var mediator = scene.Core.GetType().GetField("_gameSessionMediator", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scene.Core) as GameSessionMediator;
            scene.PseudoProgress.Construct(Stage.Levels());
            var session = new TryGameSession(0);
            session.Goals(0, 2);
            mediator.Model(session);
            session.StartGoal(0, 1);
            var texts = (scene.PseudoProgress._currentLevelTexfField.text, scene.PseudoProgress._nextLevelTexfField.text);
            // Each read of the progress line follows a second of simulated time, so its scale
            // tween has settled. The bar is expected at a third after StartGoal and at half once
            // two cars are reported.
            Step(1f);
            var goalStart = scene.PseudoProgress.progressLine.transform.localScale.x;
            session.Dispatch("UpdateCars", 2);
            Step(1f);
            var halfGoal = scene.PseudoProgress.progressLine.transform.localScale.x;
            // The dividers are the children of DeliverContainer. They are expected at x 200 and
            // 400, and only the second should have restarted its tween once.
            var dividers = scene.PseudoProgress.DeliverContainer.transform.Cast<Transform>().ToList();
            session.Dispatch("UpdateCars", 0);
            session.AddScore(0, 10f, false);
            session.AddScore(0, 10f, false);
            // With level 3 the labels are expected to read 4 and 5, one above the level. The two
            // scores must fill the play bar and tint its finish image with the complete colour.
            session.Level = 3;
            Step(1f);

            Assert.Equal(("1", "2"), texts);
            Assert.Equal(1f / 3, goalStart, 3);
            Assert.Equal(0.5f, halfGoal, 3);
            Assert.Equal(new[] {200f, 400f}, dividers.Select(x => x.localPosition.x));
            Assert.Equal(1, dividers[1].GetComponent<DOTweenAnimation>().restarts);
            Assert.Equal(1f, scene.PlayProgress.progressLine.transform.localScale.x);
            Assert.Equal(scene.PlayProgress.completeColor, scene.PlayProgress.finishImage.color);
            Assert.Equal(("4", "5"), (scene.PlayProgress._currentLevelTexfField.text, scene.PlayProgress._nextLevelTexfField.text));
            session.StartGoal(1, 0);
            // Starting the next goal must leave the level complete show request last on the
            // IronSourceProvider reference.
            Assert.Equal("show:Level_Complete", IronSourceProvider.Reference.Requests.Last());
        }

        [Fact]
        public void RewardMediatorShowsEachRewardAndFiresTheAnimationsThatApply()
        {
            GameScene.NewProcess();
            var reward = Make<RewardMediator>("Reward");
            var text = Make<TextFieldComponent>("Text", reward.transform);
            text.TextField = Make<TMPro.TextMeshProUGUI>("Label", text.transform);
            var fired = new List<string>();
            // Listener order sets the order in fired: both RewardHandler listeners run before the
            // show, score, combo and near animators.
            reward.RewardHandler.AddListener((score, combo, near) => text.ShowText(score));
            reward.RewardHandler.AddListener((score, combo, near) => fired.Add($"{score}/{combo}/{near}"));
            reward.Animations.ShowAnimation.AddListener(() => fired.Add("show"));
            reward.ScoreAnimator.AddListener(() => fired.Add("score"));
            reward.ComboAnimator.AddListener(() => fired.Add("combo"));
            reward.NearAnimator.AddListener(() => fired.Add("near"));
            var session = new TryGameSession(0);
            reward.Model(session);

            // A combo of 1 reaches the handler as 2, and a near arrival also fires the near
            // animator. The second event, with no combo or near, fires only show and score.
            session.Dispatch("DriveSuccessEvent", new DriveSuccessEvent {Score = 30, Combo = 1, Near = true});
            var shown = text.TextField.text;
            session.Dispatch("DriveSuccessEvent", new DriveSuccessEvent {Score = 10});

            Assert.Equal("30", shown);
            Assert.Equal("10", text.TextField.text);
            Assert.Equal(new[] {"30/2/True", "show", "score", "combo", "near", "10/0/False", "show", "score"}, fired);
        }

        [Fact]
        public void BaseComponentHidesAfterItsLastTimerAndFollowsAnObjectUntilToldOtherwise()
        {
            GameScene.NewProcess();
            // The camera sits 10 units back on z facing the origin, so a target at the origin
            // projects to the screen centre.
            var camera = new GameObject("Camera") {tag = "MainCamera"};
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            var view = Make<TextFieldComponent>("View");
            var hidden = new List<float>();
            view.Animations.HideAnimation.AddListener(() => hidden.Add(Time.time));
            view.HideAfter(1f);
            Step(0.5f);
            // The second HideAfter at 0.5 seconds replaces the first timer, so the single hide
            // lands near 1.5 seconds rather than at 1.
            view.HideAfter(1f);
            Step(2f);
            var target = new GameObject("Target").transform;
            // While following, each step places the view at the target's screen position. After
            // UnFollow it stays where it was, even though the target moves on.
            view.FollowTransform(target.gameObject);
            Step(0.1f);
            var centre = view.transform.position;
            target.position = new Vector3(1, 0, 0);
            Step(0.1f);
            var moved = view.transform.position;
            view.UnFollow();
            target.position = new Vector3(2, 0, 0);
            Step(0.1f);

            Assert.Single(hidden);
            Assert.InRange(hidden[0], 1.45f, 1.6f);
            Assert.Equal(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), centre);
            Assert.True(moved.x > centre.x);
            Assert.Equal(moved, view.transform.position);
        }

        [Fact]
        public void BannerTakesTheScreenWidthAndAHeightByScreenSize()
        {
            GameScene.NewProcess();
            var sizes = new List<Vector2>();
            foreach (var height in new[] {720, 1920})
            {
                // Each banner is made after the resolution changes and then stepped. It is
                // expected to span the full 1080 width, with a height of 75 on a 720 tall screen
                // and 135 on a 1920 tall one.
                Screen.SetResolution(1080, height, true);
                var banner = Make<BannerAdapt>("Banner");
                EngineLoop.Step(0.1f);
                sizes.Add(((RectTransform) banner.transform).sizeDelta);
            }

            Assert.Equal(new[] {new Vector2(1080, 75), new Vector2(1080, 135)}, sizes);
        }

        [Fact]
        public void SwitchMoveSlidesDownOnEnableAndBackUpAfterItsAutoHide()
        {
            GameScene.NewProcess();
            var panel = new GameObject("Panel");
            // The panel stays inactive while the component is added and configured, so the slide
            // on enable uses these values.
            panel.SetActive(false);
            var slide = panel.AddComponent<SwitchMoveLocalBehaviour>();
            (slide.ToUp, slide.ToDown, slide.AutoHide) = (100f, -100f, 1f);
            panel.SetActive(true);
            Step(0.5f);
            var down = panel.transform.localPosition.y;
            Step(1f);

            Assert.Equal(-100f, down);
            Assert.Equal(100f, panel.transform.localPosition.y);
            Assert.True(slide.Current);
        }

        [Fact]
        public void EnableTriggerFiresOnEveryEnable()
        {
            GameScene.NewProcess();
            var gameObject = new GameObject("Trigger");
            // Adding the trigger while inactive delays its first enable until the listener is
            // attached. Two activations then give exactly two calls, and the deactivation adds
            // none.
            gameObject.SetActive(false);
            var trigger = gameObject.AddComponent<EnableTrigger>();
            var count = 0;
            trigger.OnEnableTrigger.AddListener(() => count++);
            gameObject.SetActive(true);
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            Assert.Equal(2, count);
        }

        [Fact]
        public void ColorAnimatorLoopsItsLightThroughItsColours()
        {
            GameScene.NewProcess();
            var gameObject = new GameObject("Debug");
            gameObject.SetActive(false);
            var animator = gameObject.AddComponent<ColorAnimatorDebugView>();
            animator.Light = gameObject.AddComponent<Light>();
            (animator.Colors, animator.Duration) = (new[] {Color.red, Color.green}, 1f);
            gameObject.SetActive(true);
            var seen = new List<Color>();
            for (var frame = 0; frame < 100; frame++)
            {
                Step(GameScene.Frame);
                // A colour is recorded only when the light exactly matches a set colour and
                // differs from the last one recorded. In-between blends are therefore skipped, and
                // each visit counts once.
                if (animator.Colors.Contains(animator.Light.color) && (seen.Count == 0 || seen.Last() != animator.Light.color))
                {
                    seen.Add(animator.Light.color);
                }
            }

            Assert.Equal(new[] {Color.red, Color.green, Color.red}, seen);
        }

        [Fact]
        public void BrakeEffectsPlayOnlyOverGroundAndStopOnRelease()
        {
            GameScene.NewProcess();
            // The ground box spans x and z from -2 to 2, with its top at y 0.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(4, 1, 4);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            var car = new GameObject("Car");
            car.SetActive(false);
            car.AddComponent<Rigidbody>();
            var box = car.AddComponent<BoxCollider>();
            (box.center, box.size) = (new Vector3(0, 0.6f, 0), new Vector3(1.6f, 1.2f, 4f));
            var brake = car.AddComponent<BrakeBehaviour>();
            // Effects sit just above the ground plane. The one at x 0 is over the box and the one
            // at x 5 is past its edge.
            ParticleSystem Particle(float x)
            {
                var fx = new GameObject("Fx").AddComponent<ParticleSystem>();
                fx.transform.SetParent(car.transform, false);
                fx.transform.localPosition = new Vector3(x, 0.05f, 0);
                return fx;
            }

            brake.ParticleSystems = new[] {Particle(0), Particle(5)};
            var trail = new GameObject("Trail").AddComponent<TrailRenderer>();
            trail.transform.SetParent(car.transform, false);
            trail.transform.localPosition = new Vector3(0, 0.05f, 0);
            trail.emitting = false;
            brake.TrailRenderers = new[] {trail};
            car.SetActive(true);
            // While braking, only the effect over ground should play, and the trail should emit
            // with its object active. Releasing stops the effect and deactivates the trail's
            // object.
            brake.Brake(true);
            Step(0.2f);
            var braking = (brake.ParticleSystems[0].isPlaying, brake.ParticleSystems[1].isPlaying, trail.emitting, trail.gameObject.activeSelf);
            brake.Brake(false);
            Step(0.1f);

            Assert.Equal((true, false, true, true), braking);
            Assert.False(brake.ParticleSystems[0].isPlaying);
            Assert.False(trail.gameObject.activeSelf);
        }
    }
}
