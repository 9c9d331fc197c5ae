using UnityEngine;

namespace SelvaNex
{
    /// <summary>The game's key bindings, by name.</summary>
    public static class AVKey
    {
        public const KeyCode Alpha1 = KeyCode.Alpha1, Alpha2 = KeyCode.Alpha2, Alpha3 = KeyCode.Alpha3, Alpha4 = KeyCode.Alpha4;
        public const KeyCode Alpha5 = KeyCode.Alpha5, Alpha6 = KeyCode.Alpha6, Alpha7 = KeyCode.Alpha7, Alpha8 = KeyCode.Alpha8;
        public const KeyCode B = KeyCode.B, C = KeyCode.C, E = KeyCode.E, F = KeyCode.F, G = KeyCode.G, H = KeyCode.H, I = KeyCode.I;
        public const KeyCode K = KeyCode.K, M = KeyCode.M, N = KeyCode.N, Q = KeyCode.Q, V = KeyCode.V, Z = KeyCode.Z;
        public const KeyCode F1 = KeyCode.F1, F2 = KeyCode.F2;
        public const KeyCode Enter = KeyCode.Return, Escape = KeyCode.Escape;
        public new const KeyCode Equals = KeyCode.Equals;
        public const KeyCode Space = KeyCode.Space, Tab = KeyCode.Tab, PageUp = KeyCode.PageUp, PageDown = KeyCode.PageDown;
    }
}
