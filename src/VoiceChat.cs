using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Voz por proximidade: grava o microfone, manda trechos ADPCM e toca os que chegam.</summary>
    public class VoiceChat : MonoBehaviour
    {
        public static VoiceChat I;

        public static VoiceChat Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("VoiceChat");
            DontDestroyOnLoad(go);
            I = go.AddComponent<VoiceChat>();
            return I;
        }

        public static void OnVoice(uint from, ushort seq, byte[] adpcm, bool close)
        {
        }

        public static void DrawHud(Camera cam)
        {
        }
    }
}
