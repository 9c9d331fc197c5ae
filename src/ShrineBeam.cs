using UnityEngine;

namespace SelvaNex
{
    /// <summary>A column of light standing on a shrine or portal; dim while off, pulsing while on.</summary>
    public class ShrineBeam : MonoBehaviour
    {
        const float OffAlpha = 0.08f;
        Renderer beam;
        Color col;
        bool on;
        float flash, phase;

        /// <summary>Builds a beam of the given height and width under parent, its base at pos.</summary>
        public static ShrineBeam Create(Transform parent, Vector3 pos, bool on, float height = 24f, Color? color = null, float width = 0.6f)
        {
            var go = new GameObject("ShrineBeam");
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var sb = go.AddComponent<ShrineBeam>();
            sb.col = color ?? Gui.Electric;
            var cube = VoxelFactory.Cube(go.transform, new Vector3(0f, height / 2f, 0f), new Vector3(width, height, width), sb.col, true, false, false, "Beam");
            sb.beam = cube.GetComponent<Renderer>();
            sb.beam.sharedMaterial = new Material(VoxelFactory.UnlitBase) { color = sb.col };
            sb.SetOn(on);
            return sb;
        }

        /// <summary>Lights or dims the beam; flash gives it a short bright burst.</summary>
        public void SetOn(bool value, bool flashNow = false)
        {
            on = value;
            if (flashNow) flash = 1f;
            Apply();
        }

        void Apply()
        {
            if (beam == null) return;
            float a = on ? 0.35f + Mathf.Sin(phase * 2f) * 0.08f + flash * 0.6f : OffAlpha;
            var c = col; c.a = Mathf.Clamp01(a);
            beam.sharedMaterial.color = c;
        }

        void Update()
        {
            phase += Time.deltaTime;
            flash = Mathf.Max(0f, flash - Time.deltaTime);
            Apply();
        }
    }
}
