/*
 * Holds the shader property names and keyword strings shared by code that animates materials, with
 * each property name paired with an integer id from Shader.PropertyToID. The ids are static
 * readonly fields, so they are computed once when the class is first used. Callers can then set
 * material values by id instead of passing the name string on every call. Keyword constants have
 * no id here and are used as plain strings.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public static class ShaderConstants {
        public const string MaterialKeywordShake = "WELVALIO_KW_5";
        public const string MaterialShakeAmplitude = "_ShakeTotalAmplitude";
        /// <summary>
        /// Each id is only as good as its string, which must match the property name the shader
        /// declares.
        /// </summary>
        public static readonly int MaterialShakeAmplitudeId = Shader.PropertyToID(MaterialShakeAmplitude);
        public const string MaterialShakeRandomPhase = "_ShakeRandomPhase";
        public static readonly int MaterialShakeRandomPhaseId = Shader.PropertyToID(MaterialShakeRandomPhase);

        public const string MaterialDmg1 = "_BurnBlackPoint";
        public static readonly int MaterialDmg1Id = Shader.PropertyToID(MaterialDmg1);
        public const string MaterialDmg2 = "_BurnWhitePoint";
        public static readonly int MaterialDmg2Id = Shader.PropertyToID(MaterialDmg2);

        /// <summary>
        /// The construction keyword and lightmap texture name have no cached id.
        /// </summary>
        public const string MaterialKeywordConstruction = "WELVALIO_KW_7";
        public const string MaterialLightmapConstruction = "_LightMapExtraTex";

        public const string MaterialTint = "_Color";
        public static readonly int MaterialTintId = Shader.PropertyToID(MaterialTint);
        public const string MaterialIntensity = "_Intensity";
        public static readonly int MaterialIntensityId = Shader.PropertyToID(MaterialIntensity);

        public const string MaterialMainAlpha = "_MainTex_Alpha";
        public static readonly int MaterialMainAlphaId = Shader.PropertyToID(MaterialMainAlpha);

        public const string MaterialGraveFadeEnd = "_FadeEnd";
        public static readonly int MaterialGraveFadeEndId = Shader.PropertyToID(MaterialGraveFadeEnd);
        public const string MaterialGraveFadeStart = "_FadeStart";
        public static readonly int MaterialGraveFadeStartId = Shader.PropertyToID(MaterialGraveFadeStart);
        
        public const string MaterialCollapseCenterRadius = "_Collapse_CenterRadius";
        public static readonly int MaterialCollapseCenterRadiusId =
            Shader.PropertyToID(MaterialCollapseCenterRadius);
        public const string MaterialCollapseProgress = "_Collapse_Progress";
        public static readonly int MaterialCollapseProgressId = Shader.PropertyToID(MaterialCollapseProgress);

        public const string MaterialSpriteScale = "_SpriteScale";
        public static readonly int MaterialSpriteScaleId = Shader.PropertyToID(MaterialSpriteScale);
    }
}
