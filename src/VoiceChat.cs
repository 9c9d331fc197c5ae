/*
 * Records the microphone while T is held, cuts the samples into 100 ms frames, compresses each
 * frame with IMA ADPCM and sends it through WorldNet to the remotes in range. Incoming frames take
 * the reverse path through OnVoice, which decodes each one into a new clip on one AudioSource per
 * sender. Update opens and closes the microphone and calls Capture every frame while it is open.
 * DrawHud reads the talking flag and each speaker's until time. Encode and Decode both run Step on
 * the same 4-bit codes, so the two ends rebuild the same predictor and step index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Voz por proximidade: segurando T, grava o microfone e manda trechos de 100 ms em IMA ADPCM
    /// para até 8 jogadores perto; os trechos que chegam tocam num AudioSource por quem fala.
    /// </summary>
    public class VoiceChat : MonoBehaviour
    {
        public static VoiceChat I;
        public const int Rate = 16000;
        /// <summary>
        /// 1600 samples, which is 100 ms at 16000 Hz. Capture sends only whole frames, so a shorter
        /// tail waits in pending for later reads.
        /// </summary>
        const int Frame = Rate / 10;
        const float Range = 35f;

        /// <summary>
        /// mic is a looping one-second clip that the microphone keeps overwriting. micPos is the
        /// sample where the last read stopped.
        /// </summary>
        AudioClip mic;
        int micPos;
        /// <summary>
        /// Samples that have been read but not yet sent. The list is cleared each time recording
        /// starts, so a new press never sends audio left over from the previous one.
        /// </summary>
        readonly List<float> pending = new List<float>();
        /// <summary>
        /// Counter sent with each frame. Being a ushort, it wraps from 65535 back to 0.
        /// </summary>
        ushort seq;
        bool talking;

        /// <summary>
        /// until is the unscaled time at which the last clip ends, plus 0.2 s. DrawHud lists the
        /// speaker only before that time.
        /// </summary>
        class Speaker { public AudioSource src; public float until; }
        readonly Dictionary<uint, Speaker> speakers = new Dictionary<uint, Speaker>();

        public static VoiceChat Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("VoiceChat");
            DontDestroyOnLoad(go);
            I = go.AddComponent<VoiceChat>();
            return I;
        }

        void Awake() { I = this; }

        void Update()
        {
            var wm = WorldMode.I;
            // All five conditions must hold. An open chat box keeps the T key from opening the
            // microphone, and releasing T or losing any condition closes it on the same frame.
            bool want = WorldNet.Online && WorldMode.Active && wm.player != null && !wm.chatOpen && Input.GetKey(KeyCode.T);
            if (want && !talking)
            {
                // A null device name picks the default microphone. With looping on and a
                // one-second length, the clip works as a ring buffer that Capture reads by
                // position.
                mic = Microphone.Start(null, true, 1, Rate);
                micPos = 0;
                pending.Clear();
                talking = true;
            }
            else if (!want && talking)
            {
                Microphone.End(null);
                mic = null;
                talking = false;
            }
            if (talking) Capture();
        }

        /// <summary>Reads the samples the microphone wrote since last frame and sends whole frames.</summary>
        void Capture()
        {
            int pos = Microphone.GetPosition(null);
            if (pos == micPos) return;
            // Handles wrap-around in the ring. With a 16000-sample clip, micPos 15000 and pos 600
            // give n = 16000 - 15000 + 600 = 1600.
            int n = pos > micPos ? pos - micPos : mic.samples - micPos + pos;
            var buf = new float[mic.samples];
            mic.GetData(buf, 0);
            // The whole clip is copied each call, but only the n new samples, read modulo the clip
            // length, are added to pending.
            for (int i = 0; i < n; i++) pending.Add(buf[(micPos + i) % mic.samples]);
            micPos = pos;
            while (pending.Count >= Frame)
            {
                // If several frames have piled up (for example 3300 samples), two go out this call
                // and the 100-sample remainder waits.
                float[] chunk = pending.GetRange(0, Frame).ToArray();
                pending.RemoveRange(0, Frame);
                // The listeners are chosen again for every frame, so someone who walks in or out
                // of range is picked up or dropped within 100 ms.
                WorldNet.I.SendVoice(seq++, Encode(chunk), Listeners());
            }
        }

        /// <summary>Remote players within range, nearest first.</summary>
        static List<uint> Listeners()
        {
            var me = WorldMode.I.player.transform.position;
            var list = new List<KeyValuePair<float, uint>>();
            foreach (var rm in WorldNet.I.remotes.Values)
            {
                // Remotes with no f object are skipped. Distance is measured in 3D, and anyone at
                // 35 units or less is kept.
                if (rm.f == null) continue;
                float d = (rm.f.transform.position - me).magnitude;
                if (d <= Range) list.Add(new KeyValuePair<float, uint>(d, rm.id));
            }
            list.Sort((a, b) => a.Key.CompareTo(b.Key));
            var ids = new List<uint>();
            foreach (var kv in list) ids.Add(kv.Value);
            return ids;
        }

        public static void OnVoice(uint from, ushort seq, byte[] adpcm, bool close)
        {
            var vc = Ensure();
            if (close)
            {
                // A close message destroys the sender's AudioSource and forgets the sender. The
                // next packet from that id builds a new source.
                if (vc.speakers.TryGetValue(from, out var gone)) { Destroy(gone.src.gameObject); vc.speakers.Remove(from); }
                return;
            }
            // At least 4 bytes are needed: the 3-byte header plus one data byte holding two
            // samples.
            if (adpcm == null || adpcm.Length < 4) return;
            if (!vc.speakers.TryGetValue(from, out var sp))
            {
                var go = new GameObject("Voz_" + from);
                go.transform.SetParent(vc.transform, false);
                sp = new Speaker { src = go.AddComponent<AudioSource>() };
                sp.src.playOnAwake = false;
                vc.speakers[from] = sp;
            }
            float[] pcm = Decode(adpcm);
            // Each packet becomes its own clip and replaces the previous one. Play restarts the
            // source, so a packet that arrives before the last clip ends cuts that clip short.
            var clip = AudioClip.Create("voz", pcm.Length, 1, Rate, false);
            clip.SetData(pcm, 0);
            sp.src.clip = clip;
            var rm = WorldNet.I != null && WorldNet.I.remotes.TryGetValue(from, out var r) ? r : null;
            var pl = WorldMode.I != null ? WorldMode.I.player : null;
            // An unknown remote or a missing player counts as distance 0, so it plays at full
            // volume.
            float d = rm != null && rm.f != null && pl != null ? (rm.f.transform.position - pl.transform.position).magnitude : 0f;
            // Volume falls off linearly to 0 at 45.5 units, which is 1.3 times Range. A speaker at
            // 35 units plays at about 0.23, and one at 10 units at about 0.78.
            sp.src.volume = Mathf.Clamp01(1f - d / (Range * 1.3f));
            sp.src.Play();
            sp.until = Time.unscaledTime + clip.length + 0.2f;
        }

        /// <summary>Who is speaking now, and our own microphone while it is open.</summary>
        public static void DrawHud(Camera cam)
        {
            if (I == null) return;
            // Entries stack downward from y 120 at the right edge: the open-microphone banner
            // takes 40 px and each active speaker 34 px.
            float y = 120f;
            if (I.talking)
            {
                Gui.RoundRect(new Rect(Gui.W - 260, y, 240, 34), new Color(0.8f, 0.15f, 0.15f, 0.85f), 10f);
                Gui.Text(new Rect(Gui.W - 260, y, 240, 34), "Microfone aberto", 16, Color.white, TextAnchor.MiddleCenter);
                y += 40f;
            }
            foreach (var kv in I.speakers)
            {
                if (Time.unscaledTime > kv.Value.until) continue;
                // A speaker whose id is not among the remotes is shown as "?".
                string name = WorldNet.I != null && WorldNet.I.remotes.TryGetValue(kv.Key, out var rm) ? rm.name : "?";
                Gui.RoundRect(new Rect(Gui.W - 260, y, 240, 30), new Color(0f, 0f, 0f, 0.55f), 10f);
                Gui.TextFit(new Rect(Gui.W - 250, y + 3, 220, 24), "Falando: " + name, 15, new Color(0.6f, 1f, 0.7f));
                y += 34f;
            }
        }

        // ---------------- IMA ADPCM ----------------
        static readonly int[] StepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97,
            107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428,
            4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350,
            22385, 24623, 27086, 29794, 32767
        };
        /// <summary>
        /// Indexed by the code's lower 3 bits. Codes 0 to 3 lower the step index by 1, and codes 4
        /// to 7 raise it by 2, 4, 6 or 8.
        /// </summary>
        static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8 };

        /// <summary>Header: first sample (int16) and step index (byte); then two samples a byte.</summary>
        public static byte[] Encode(float[] pcm)
        {
            // Takes 3 header bytes plus one byte per two samples. A 1600-sample frame becomes 803
            // bytes.
            var o = new byte[3 + (pcm.Length + 1) / 2];
            // The predictor starts at the first sample, stored little-endian in bytes 0 and 1. The
            // step index starts at 0, and byte 2 records that 0 for Decode.
            int pred = Mathf.Clamp((int)(pcm.Length > 0 ? pcm[0] * 32767f : 0f), -32768, 32767), idx = 0;
            o[0] = (byte)(pred & 255); o[1] = (byte)((pred >> 8) & 255); o[2] = 0;
            for (int i = 0; i < pcm.Length; i++)
            {
                int s = Mathf.Clamp((int)(pcm[i] * 32767f), -32768, 32767);
                // Quantises the gap to the predictor in thirds of the step. With step 16 and diff
                // 13: 13 is under 16, 13 >= 8 sets bit 2 and leaves 5, and 5 >= 4 sets bit 1,
                // giving code 3.
                int step = StepTable[idx], diff = s - pred, code = 0;
                if (diff < 0) { code = 8; diff = -diff; }
                if (diff >= step) { code |= 4; diff -= step; }
                if (diff >= step >> 1) { code |= 2; diff -= step >> 1; }
                if (diff >= step >> 2) code |= 1;
                // pred is advanced with the decoder's own reconstruction rather than set to s.
                // Encoder and decoder therefore hold the same predictor, and rounding errors are
                // corrected on the next sample instead of adding up.
                Step(code, ref pred, ref idx);
                // Even samples go in the low nibble and odd samples in the high nibble, which is
                // the order Decode shifts them out in.
                o[3 + i / 2] |= (byte)((i & 1) == 0 ? code : code << 4);
            }
            return o;
        }

        public static float[] Decode(byte[] adpcm)
        {
            // The cast to short restores the sign of the 16-bit first sample. The stored step
            // index is clamped into 0..88 before it indexes StepTable.
            int pred = (short)(adpcm[0] | (adpcm[1] << 8)), idx = Mathf.Clamp(adpcm[2], 0, 88);
            // Two samples per data byte. An odd sample count leaves a zero high nibble in the last
            // byte, which still decodes into one extra sample.
            var o = new float[(adpcm.Length - 3) * 2];
            for (int i = 0; i < o.Length; i++)
            {
                int code = (adpcm[3 + i / 2] >> ((i & 1) * 4)) & 15;
                Step(code, ref pred, ref idx);
                o[i] = pred / 32768f;
            }
            return o;
        }

        static void Step(int code, ref int pred, ref int idx)
        {
            int step = StepTable[idx];
            // Rebuilds the gap from the code bits plus an eighth of the step. With step 16 and
            // code 3: 2 + 8 + 4 = 14, close to the encoded 13.
            int diff = step >> 3;
            if ((code & 4) != 0) diff += step;
            if ((code & 2) != 0) diff += step >> 1;
            if ((code & 1) != 0) diff += step >> 2;
            // Bit 3 is the sign. The result is clamped to the int16 range so a run of large codes
            // cannot overflow.
            pred = Mathf.Clamp((code & 8) != 0 ? pred - diff : pred + diff, -32768, 32767);
            idx = Mathf.Clamp(idx + IndexTable[code & 7], 0, 88);
        }
    }
}
