/*
 * Groups debug drawing helpers for cubes, bounds, rectangles and points. DrawBounds turns a Bounds
 * into the centre and the full size, twice the extents, that DrawCube takes. The other bodies are
 * empty, so no call produces any drawing.
 */
using UnityEngine;

namespace Unity.Utils
{
    public static class DebugX
    {
        
        public static void DrawCube(Vector3 pos, Color col, Vector3 scale, float duration = 0)
        {
        }

        public static void DrawBounds(Bounds bounds, Color col, float duration = 0)
        {
            DrawCube(bounds.center, col, bounds.extents * 2, duration);
        }

        public static void DrawRect(Rect rect, Color col, float duration = 0)
        {
        }

        public static void DrawRect(Vector3 pos, Color col, Vector3 scale, float duration = 0)
        {
        }
        public static void DrawPoint(Vector3 pos, Color col, float scale, float duration = 0)
        {
        }

    }
}
