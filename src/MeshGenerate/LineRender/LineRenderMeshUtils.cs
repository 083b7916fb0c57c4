/*
 * Extension helpers over MeshGenerator enums: ToBool is true for every mode except Broken, and
 * IsAuto is true only for AutoDetect.
 */
using WELVALIO.Scripts;
using UnityEngine;
namespace MeshGenerate.LineRender
{
    public static class LineRenderMeshUtils
    {
        public static bool ToBool(this MeshGenerator.Modes modes)
        {
            return modes != MeshGenerator.Modes.Broken;
        }

        public static bool IsAuto(this MeshGenerator.GenerationModes modes)
        {
            return modes == MeshGenerator.GenerationModes.AutoDetect;
        }
    }
    
}
