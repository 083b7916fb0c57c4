/*
 * Tests two camera image effects: each one is built on an inactive object, its public fields are
 * set, and the object is activated and stepped one frame. The private material the effect builds
 * is then read by reflection, and its shader and properties are checked against those fields. The
 * second test also shows that the distort effect turns itself off when it has no noise texture.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class ZoomEffectTests
    {
        /// <summary>
        /// Adds the camera first and the effect second, while the object is inactive. Unity does
        /// not wake the components of an inactive object, so the effect runs its enable-time code
        /// only after the test has set its fields and activated it.
        /// </summary>
        static T AddEffect<T>() where T : MonoBehaviour
        {
            var go = new GameObject("camera");
            go.SetActive(false);
            go.AddComponent<Camera>();
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Reads the private "_mnMat" field by reflection. If that field is renamed, GetField
        /// returns null and the test fails with a null reference, not with an assertion.
        /// </summary>
        static Material MainMaterial(MonoBehaviour effect) =>
            (Material)effect.GetType().GetField("_mnMat", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(effect);

        [Fact]
        public void DistortSetsItsMaterialFromItsFieldsWhenTheCameraRenders()
        {
            var distort = AddEffect<ZoomDistort>();
            distort.noiseTexture = new Texture2D(4, 4);
            distort.effectIntensity = 0.5f;
            distort.noiseFrequencies = new IntVector3Params(1, 2, 3);
            distort.maskCenter = new Vector2(0.25f, 0.75f);
            distort.gameObject.SetActive(true);
            FrameLoop.Step();

            var material = MainMaterial(distort);
            Assert.Same(Shader.Find("TORSALIN-U5/z-ImageFX/Zoom/Distort"), material.shader);
            Assert.Equal(0.75f, material.GetFloat("_ScaleUVs"));
            // The three noise frequencies and the two mask coordinates are passed as vectors, with
            // the unused components left at zero.
            Assert.Equal(new Vector4(1, 2, 3, 0), material.GetVector("_NoiseTilings"));
            Assert.Equal(new Vector4(0.25f, 0.75f, 0, 0), material.GetVector("_MaskCenter"));
            Assert.Same(distort.noiseTexture, material.GetTexture("_NoiseTex"));
            Assert.NotNull(material.GetTexture("_MasksTex"));
            Object.DestroyImmediate(distort.gameObject);
        }

        [Fact]
        public void BlurWidensEachPassAndDistortWithoutNoiseTurnsItselfOff()
        {
            var blur = AddEffect<ZoomBlur>();
            blur.blurSize = 10f;
            blur.blurIterations = 3;
            blur.gameObject.SetActive(true);
            FrameLoop.Step();
            // Expects the width to grow with each pass: 10 × 3 iterations = 30.
            Assert.Equal(30f, MainMaterial(blur).GetFloat("_BlurWidth"));

            var distort = AddEffect<ZoomDistort>();
            distort.gameObject.SetActive(true);
            // No frame is stepped here, so the effect disables itself during activation, because
            // noiseTexture was never set.
            Assert.False(distort.enabled);
            Object.DestroyImmediate(blur.gameObject);
            Object.DestroyImmediate(distort.gameObject);
        }
    }
}
