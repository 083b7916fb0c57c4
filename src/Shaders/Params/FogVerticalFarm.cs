/*
 * Publishes the vertical fog height, power and opacity as global shader floats through the awake
 * list, with no update parameters and no keywords.
 */
using System;
using UnityEngine;

namespace Shaders.Params {
    [AddComponentMenu("Shader Parameters/Vertical fog (Farm)")]
    public class FogVerticalFarm : GlobalParamSetterBase {

        public float FogMaxHeight = 0;

        /// <summary>
        /// Range limits FogPower and FogOpacity to 0..1 only in the inspector; FogMaxHeight has no
        /// limit.
        /// </summary>
        [Range(0, 1)]
        public float FogPower = .9f;

        [Range(0, 1)]
        public float FogOpacity = 1;

        protected override void LoadParams (
                            out GlobalParam[] paramsAwake,
                            out GlobalParam[] paramsUpdate,
                            out string[] keywords)
        {
            paramsAwake = new GlobalParam[]{
                GlobalParam.New("_gVertFog_maxHeight", () => FogMaxHeight),
                GlobalParam.New("_gVertFog_power", () => FogPower),
                GlobalParam.New("_gVertFog_opacity", () => FogOpacity),
            };
            paramsUpdate = new GlobalParam[0];
            keywords = new string[0];
        }

    }
}
