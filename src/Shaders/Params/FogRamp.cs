/*
 * Turns on the fog ramp shader keyword and sets the horizon colour and the two ramp heights as
 * shader globals. Because of ExecuteInEditMode, this also happens in the editor.
 */
using UnityEngine;

namespace Shaders.Params {

    [ExecuteInEditMode]
    [AddComponentMenu("Shader Parameters/Fog Ramp")]
    public class FogRamp : MonoBehaviour {

        public Color HorizonColor = new Color(.5f, .5f, .5f, 1);

        [Tooltip("The highest end of the ramp: the height at which fog has horizon color.")]
        public float HorizonLevel = 1;

        [Tooltip("The lowest end of the ramp: the height at which fog has it's usual color.")]
        public float CommonFogLevel = -1;

        /// <summary>
        /// Called from both Start and OnEnable, so the globals are set again each time the
        /// component becomes active.
        /// </summary>
        public void SetFogValues () {
            Shader.EnableKeyword("WELVALIO_SHDMODE_FOGRAMP_VERT");

            Shader.SetGlobalColor("_HorizonColor", HorizonColor);
            Shader.SetGlobalFloat("_FogRamp_Horizon", HorizonLevel);
            Shader.SetGlobalFloat("_FogRamp_SrcFog", CommonFogLevel);
        }

        /// <summary>
        /// Only the keyword is turned off; the three globals keep their last values. Being static,
        /// it can be called without an instance.
        /// </summary>
        public static void UnsetFogValues () {
            Shader.DisableKeyword("WELVALIO_SHDMODE_FOGRAMP_VERT");
        }

        void Start () {
            SetFogValues();
        }

        void OnEnable () {
            SetFogValues();
        }

        void OnDisable () {
            UnsetFogValues();
        }

        void OnDestroy () {
            UnsetFogValues();
        }

    }

}
