using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The sky stage's show: while the player is within earshot the song loops and the LED wall,
    /// the spotlights and the sparks follow its beat. The idol and the crowd read the beat from I.
    /// </summary>
    public class StageShow : MonoBehaviour
    {
        public static StageShow I;
        const float Bpm = 120f;
        const float Earshot = 100f;

        public Vector3 center;
        public Renderer[] panels;
        public int panelCols, panelRows;
        public Light[] spots;
        public Transform[] spotPivots;
        public Vector3[] sparkAt;
        public AudioSource src;

        float showT;
        int lastBeat = -1;
        bool owned;

        public bool Playing { get; private set; }
        /// <summary>Beats counted since the show started.</summary>
        public int Beat => Mathf.FloorToInt(showT * Bpm / 60f);
        /// <summary>0..1 position inside the current beat.</summary>
        public float BeatPhase => showT * Bpm / 60f - Beat;
        /// <summary>1 on the beat, falling to 0 before the next.</summary>
        public float Pulse => (1f - BeatPhase) * (1f - BeatPhase);

        void Awake() { I = this; }

        void OnDestroy() { if (I == this) I = null; }

        void Update()
        {
            var w = WorldMode.I;
            bool near = w != null && w.player != null && w.inSky
                && (w.player.transform.position - center).sqrMagnitude < Earshot * Earshot;
            if (near != Playing)
            {
                Playing = near;
                showT = 0f; lastBeat = -1;
                if (src != null) { if (near) src.Play(); else src.Stop(); }
                foreach (var l in spots ?? new Light[0]) { l.enabled = near; l.intensity = near ? 2.4f : 0f; }
                if (!near) Paint(0f);
            }
            if (!Playing) return;
            showT += Time.deltaTime;
            Paint(showT);
            if (spotPivots != null)
                for (int i = 0; i < spotPivots.Length; i++)
                    spotPivots[i].localRotation = Quaternion.Euler(70f + Mathf.Sin(showT * 0.9f + i) * 12f, Mathf.Sin(showT * 0.7f + i * 1.7f) * 35f, 0f);
            int b = Beat;
            if (b != lastBeat)
            {
                lastBeat = b;
                if (b % 8 == 0 && sparkAt != null)
                    foreach (var p in sparkAt)
                        Fx.Burst(p, new Color(1f, 0.8f, 0.4f), 14, 6f, 0.08f, 0.7f, -1f, 0.5f);
            }
        }

        /// <summary>Colours the LED wall: a wave of hues crossing it, brighter on the beat.</summary>
        void Paint(float t)
        {
            if (panels == null) return;
            for (int c = 0; c < panelCols; c++)
                for (int r = 0; r < panelRows; r++)
                {
                    var pr = panels[c * panelRows + r];
                    if (pr == null) continue;
                    Color col = t <= 0f ? new Color(0.08f, 0.06f, 0.1f)
                        : Color.HSVToRGB(Mathf.Repeat(t * 0.1f + c * 0.04f + r * 0.02f, 1f), 0.7f, 0.5f + Pulse * 0.5f);
                    // each panel gets its own material, so the shared one of its colour stays put
                    if (!owned) pr.sharedMaterial = new Material(VoxelFactory.UnlitBase);
                    pr.sharedMaterial.color = col;
                }
            owned = true;
        }
    }
}
