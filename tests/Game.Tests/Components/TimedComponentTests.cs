/*
 * Checks components driven by elapsed time, plus a few helpers pressed by hand. Time is advanced
 * with FrameLoop.Step(seconds), after which the tests read a label, active flags, a renderer's
 * material or a component's index. Timed components are added to inactive objects so their
 * settings exist before activation starts their clocks.
 */
using System.Collections.Generic;
using Assets.Scripts;
using GalvoRia;
using UnityEngine;
using UnityEngine.UI;
using WELVALIO;
using WELVALIO.Scripts.Testing;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class TimedComponentTests
    {
        static T AddInactive<T>(string name) where T : MonoBehaviour
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void FpsCounterShowsTheFramesOfItsPeriod()
        {
            var counter = AddInactive<FpsCounter1>("fps");
            var label = counter.gameObject.AddComponent<Text>();
            counter.Frequency = 1f;
            counter.gameObject.SetActive(true);
            for (int i = 0; i < 4; i++)
            {
                // Four 0.5 s frames span two one-second periods, and each period holds 2 frames.
                FrameLoop.Step(0.5f);
            }

            Assert.Equal("FPS: 2", label.text);
            Object.DestroyImmediate(counter.gameObject);
        }

        [Fact]
        public void FpsCounterOnItsTextCountsTheFramesOfTheLastSecond()
        {
            var go = new GameObject("fps");
            var label = go.AddComponent<Text>();
            go.AddComponent<FpsCounter2>();
            for (int i = 0; i < 9; i++)
            {
                // Nine 0.25 s frames leave four frames inside the last second. The label is parsed
                // with the current culture and compared at zero decimals.
                FrameLoop.Step(0.25f);
            }

            Assert.Equal(4f, float.Parse(label.text, System.Globalization.CultureInfo.CurrentCulture), 0);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SwitchAfterDelayFlipsItsObjectsOnceTheDelayIsOver()
        {
            var on = new GameObject("on");
            var off = new GameObject("off");
            off.SetActive(false);
            var comp = AddInactive<SwitchAfterDelay_Comp>("switch");
            comp.switchAfterDelay = new SwitchAfterDelay
            {
                toDisable = new List<GameObject> { on },
                toEnable = new List<GameObject> { off },
                delay = 1,
                loop = false,
            };
            comp.gameObject.SetActive(true);

            FrameLoop.Step(0.5f);
            FrameLoop.Step(0.5f);
            Assert.True(on.activeSelf);
            // At exactly 1 s nothing has switched yet. After the next frame, at 1.6 s, `on` is off
            // and `off` is on.
            FrameLoop.Step(0.6f);
            Assert.False(on.activeSelf);
            Assert.True(off.activeSelf);
            Object.DestroyImmediate(comp.gameObject);
            Object.DestroyImmediate(on);
            Object.DestroyImmediate(off);
        }

        [Fact]
        public void MaterialAfterDelayIsAppliedToItsRenderers()
        {
            var material = new Material(Shader.Find("Farm/Night"));
            var renderer = new GameObject("house").AddComponent<MeshRenderer>();
            var comp = AddInactive<ApplyMaterialAfterDelay_Comp>("apply");
            comp.applyMaterialAfterDelay = new ApplyMaterialAfterDelay
            {
                material = material,
                applyTo = new List<MeshRenderer> { renderer },
                delay = 2,
            };
            comp.gameObject.SetActive(true);

            FrameLoop.Step(1f);
            // At 1 s of a 2 s delay the renderer still has no material. By 3 s it holds the given
            // one.
            Assert.Null(renderer.sharedMaterial);
            FrameLoop.Step(1f);
            FrameLoop.Step(1f);
            Assert.Same(material, renderer.sharedMaterial);
            Object.DestroyImmediate(comp.gameObject);
            Object.DestroyImmediate(renderer.gameObject);
        }

        [Fact]
        public void LoopEnableTurnsOnOneComponentAtATimeThenNone()
        {
            var go = new GameObject("tester");
            var first = go.AddComponent<Text>();
            var second = go.AddComponent<Image>();
            var loop = go.AddComponent<LoopEnable_Components>();
            loop.Components = new Behaviour[] { first, second };

            // Each call enables only the next component in the array. After the last one, all are
            // disabled and Current is −1.
            loop.NextComponent();
            Assert.Equal((true, false), (first.enabled, second.enabled));
            loop.NextComponent();
            Assert.Equal((false, true), (first.enabled, second.enabled));
            loop.NextComponent();
            Assert.Equal((false, false, -1), (first.enabled, second.enabled, loop.Current));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ToggleOnTimerKeepsTheTimeLeftOverFromALongFrame()
        {
            var target = new GameObject("blinking");
            var toggle = AddInactive<ToggleOnTimer>("toggle");
            toggle.TimeDelay = 1f;
            toggle.Objects = new[] { target };
            toggle.gameObject.SetActive(true);

            // The first 1.2 s frame toggles the target off and keeps the 0.2 s left over. Adding
            // 0.5 makes 0.7, which is below the delay.
            FrameLoop.Step(1.2f);
            Assert.False(target.activeSelf);
            FrameLoop.Step(0.5f);
            Assert.False(target.activeSelf);
            // Adding 0.3 reaches 1.0 and toggles the target back on. If the 0.2 had been dropped,
            // only 0.8 would have built up and the target would still be off.
            FrameLoop.Step(0.3f);
            Assert.True(target.activeSelf);
            Object.DestroyImmediate(toggle.gameObject);
            Object.DestroyImmediate(target);
        }

        [Fact]
        public void TesterMakesItsPrefabOnceThenTogglesIt()
        {
            var prefab = new GameObject("panel");
            prefab.SetActive(false);
            var tester = new GameObject("tester").AddComponent<TesterDisabler>();
            tester.Prefab = prefab;

            tester.DoButton();
            // GameObject.Find sees only active objects, so the clone of the inactive prefab must
            // be active.
            var made = GameObject.Find("panel(Clone)");
            Assert.NotNull(made);
            tester.DoButton();
            Assert.Null(GameObject.Find("panel(Clone)"));
            tester.DoButton();
            // The third press reactivates the same clone instead of making a second one.
            Assert.Same(made, GameObject.Find("panel(Clone)"));
            Object.DestroyImmediate(made);
            Object.DestroyImmediate(tester.gameObject);
            Object.DestroyImmediate(prefab);
        }
    }
}
