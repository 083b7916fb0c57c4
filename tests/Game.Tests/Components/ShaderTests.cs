/*
 * Checks components that write shader globals and keywords, copy materials and warm shader variant
 * collections. Setters are added to inactive objects, so their values are set before OnEnable
 * writes them. The tests then read the effect back through Shader's global getters. Shader globals
 * and keywords are shared by the whole process, so each test reads them right after its own setup.
 */
using System.Collections.Generic;
using Shaders;
using Shaders.Materials;
using Shaders.Params;
using UnityEngine;
using WELVALIO.Scripts.Params;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class ShaderTests
    {
        static T AddInactive<T>(string name) where T : MonoBehaviour
        {
            // Each call makes its own object, so the caller owns it and destroys it.
            var go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void ColorSetterWritesItsScaledGlobalColourAndKeywordWhenEnabled()
        {
            var tint = AddInactive<FarmGlobalTint>("tint");
            tint.Color = new Color(0.5f, 0.25f, 1f, 0.5f);
            tint.ScaleIntensity = 2f;
            tint.gameObject.SetActive(true);

            // RGB is multiplied by ScaleIntensity and alpha is kept: (0.5, 0.25, 1) × 2 = (1, 0.5,
            // 2) with alpha 0.5. The write happens on activation, with no frame stepped.
            Assert.Equal(new Color(1f, 0.5f, 2f, 0.5f), Shader.GetGlobalColor("_gOverallFarm_TintColor"));
            Assert.True(Shader.IsKeywordEnabled("WELVALIO_SHDMODE_FARM_GLOBAL_TINT"));
            Object.DestroyImmediate(tint.gameObject);
        }

        [Fact]
        public void ParamLerpMovesTheGlobalsToTheTargetSetupOverItsDuration()
        {
            var from = AddInactive<FogVerticalFarm>("day");
            var to = AddInactive<FogVerticalFarm>("night");
            to.FogMaxHeight = 10f;
            var parent = new GameObject("lerp");
            FrameLoop.Step(0.25f);

            // Start puts a GlobalParamLerp on the parent. Right after the call the global shows
            // the start setup's height of 0.
            GlobalParamLerp.Start(parent, new IGlobalLightLerp[] { from }, new IGlobalLightLerp[] { to }, 1f);
            Assert.Equal(0f, Shader.GetGlobalFloat("_gVertFog_maxHeight"), 3);
            FrameLoop.Step(0.25f);
            FrameLoop.Step(0.25f);
            // After two 0.25 s frames, half of the one-second duration has passed: 0 + (10 − 0) ×
            // 0.5 = 5.
            Assert.Equal(5f, Shader.GetGlobalFloat("_gVertFog_maxHeight"), 3);
            FrameLoop.Step(0.25f);
            FrameLoop.Step(0.3f);
            // By 1.05 s the duration is passed, so the value holds at the target's 10 and the lerp
            // component disables itself.
            Assert.Equal(10f, Shader.GetGlobalFloat("_gVertFog_maxHeight"), 3);
            Assert.False(parent.GetComponent<GlobalParamLerp>().enabled);
            Object.DestroyImmediate(parent);
            Object.DestroyImmediate(from.gameObject);
            Object.DestroyImmediate(to.gameObject);
        }

        [Fact]
        public void UniqueMaterialGivesTheRendererItsOwnCopyWithTheKeywords()
        {
            var shared = new Material(Shader.Find("Farm/Rock"));
            shared.EnableKeyword("SNOW");
            var go = new GameObject("rock");
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = shared;
            go.AddComponent<ForceUniqueMaterial>();
            FrameLoop.Step();

            // After one frame the renderer holds its own material. It keeps the shared material's
            // shader and its SNOW keyword, and the shared material is left as it was.
            Assert.NotSame(shared, renderer.sharedMaterial);
            Assert.Same(shared.shader, renderer.sharedMaterial.shader);
            Assert.True(renderer.sharedMaterial.IsKeywordEnabled("SNOW"));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void WarmUpWarmsItsCollectionsOnWake()
        {
            var warmUp = AddInactive<ShaderVariantsWarmUp>("warm-up");
            var collections = new List<ShaderVariantCollection> { new ShaderVariantCollection(), new ShaderVariantCollection() };
            warmUp.shaderVariantCollections = collections;
            // The warm-up happens on activation alone, without a frame step, and covers every
            // collection in the list.
            warmUp.gameObject.SetActive(true);

            Assert.All(collections, c => Assert.True(c.isWarmedUp));
            Object.DestroyImmediate(warmUp.gameObject);
        }

        [Fact]
        public void OnlySettersThatAskForItUnsetTheirValuesWhenDisabled()
        {
            var tint = AddInactive<FarmGlobalTint>("tint");
            tint.Color = Color.red;
            var fog = AddInactive<FogVerticalFarm>("fog");
            fog.FogPower = 0.5f;
            tint.gameObject.SetActive(true);
            fog.gameObject.SetActive(true);

            tint.gameObject.SetActive(false);
            fog.gameObject.SetActive(false);
            // Disabling the tint clears its keyword and resets the colour to white. Disabling the
            // fog leaves its power at 0.5.
            Assert.False(Shader.IsKeywordEnabled("WELVALIO_SHDMODE_FARM_GLOBAL_TINT"));
            Assert.Equal(Color.white, Shader.GetGlobalColor("_gOverallFarm_TintColor"));
            Assert.Equal(0.5f, Shader.GetGlobalFloat("_gVertFog_power"));

            Object.DestroyImmediate(fog.gameObject);
            // Destroying the fog setter is expected to bring the power down to 0.
            Assert.Equal(0f, Shader.GetGlobalFloat("_gVertFog_power"));
            Object.DestroyImmediate(tint.gameObject);
        }

        [Fact]
        public void ScrolledTextureOffsetMovesEachFrameAndWrapsIntoHalfAUnit()
        {
            var wind = AddInactive<FarmGrassWind>("wind");
            wind.NoiseScroll = new Scroller { ScrollSpeeds = new Vector2(1f, 0f), SpeedScale = 0.3f };
            wind.gameObject.SetActive(true);

            FrameLoop.Step(1f);
            // The expected values fit an offset that moves by −1 × 0.3 per second. After one
            // second it is −0.3.
            Assert.Equal(-0.3f, Shader.GetGlobalVector("_gGrassWindNoise_ST").z, 4);
            FrameLoop.Step(1f);
            // After two seconds it would be −0.6, which lies past half a unit, so it is brought
            // back by one whole unit to 0.4.
            Assert.Equal(0.4f, Shader.GetGlobalVector("_gGrassWindNoise_ST").z, 4);
            Object.DestroyImmediate(wind.gameObject);
        }

        [Fact]
        public void ParamLerpWithNegativeDurationShowsTheStartSetupAndStops()
        {
            var from = AddInactive<FogVerticalFarm>("day");
            from.FogOpacity = 0.2f;
            var to = AddInactive<FogVerticalFarm>("night");
            var parent = new GameObject("lerp");

            GlobalParamLerp.Start(parent, new IGlobalLightLerp[] { from }, new IGlobalLightLerp[] { to }, -1f);
            FrameLoop.Step();
            // With a negative duration one frame is enough to show the start setup's opacity of
            // 0.2 and to disable the lerp.
            Assert.Equal(0.2f, Shader.GetGlobalFloat("_gVertFog_opacity"), 4);
            Assert.False(parent.GetComponent<GlobalParamLerp>().enabled);
            Object.DestroyImmediate(parent);
            Object.DestroyImmediate(from.gameObject);
            Object.DestroyImmediate(to.gameObject);
        }
    }
}
