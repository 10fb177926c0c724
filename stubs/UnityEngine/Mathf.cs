// Stand-in for the game engine's float math helpers (UnityEngine.Mathf).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => (float)Math.Round(f);
    }
}
