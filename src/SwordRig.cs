using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The flying sword's board: a big blade lying flat under the rider's feet, in the model and
    /// colour chosen in Companheiros, with glow and aura levels 0..3. It bobs while hovering,
    /// leaves sparks while boosting and banks with the rider's tilt.
    /// </summary>
    public class SwordRig : MonoBehaviour
    {
        public static readonly string[] ModelNames = { "Lâmina Clássica", "Montante", "Katana", "Lâmina de Cristal" };
        public static readonly string[] ColorNames = { "Aço Celeste", "Ouro", "Rubi", "Esmeralda", "Ametista", "Obsidiana" };
        static readonly Color[] Colors =
        {
            new Color(0.55f, 0.85f, 1f), new Color(1f, 0.82f, 0.3f), new Color(0.9f, 0.15f, 0.2f),
            new Color(0.2f, 0.85f, 0.45f), new Color(0.65f, 0.4f, 1f), new Color(0.12f, 0.1f, 0.16f)
        };

        public bool boost;      // boost lit: brighter sparks behind the blade
        public bool netTilt;    // a remote's board: the tilt comes from its state, not from here
        public int glow, aura;
        public Color color;
        Transform blade;
        float sparkT;

        public static Color ColorOf(int i) { return Colors[Mathf.Clamp(i, 0, Colors.Length - 1)]; }

        /// <summary>Builds the board under <paramref name="parent"/> (the rider's model root).</summary>
        public static SwordRig Build(Transform parent, int model, int colorIdx, int glow, int aura)
        {
            var go = new GameObject("EspadaVoadora");
            go.transform.SetParent(parent, false);
            var rg = go.AddComponent<SwordRig>();
            rg.color = ColorOf(colorIdx);
            rg.glow = Mathf.Clamp(glow, 0, 3);
            rg.aura = Mathf.Clamp(aura, 0, 3);
            rg.blade = VoxelFactory.Pivot(go.transform, new Vector3(0f, -0.15f, 0f), "Blade");
            Color steel = Color.Lerp(rg.color, Color.white, 0.35f), dark = Color.Lerp(rg.color, Color.black, 0.5f);
            bool lit = rg.glow > 0;
            float w = model == 1 ? 0.9f : model == 2 ? 0.45f : 0.65f;
            float len = model == 1 ? 3.2f : 2.8f;
            VoxelFactory.Cube(rg.blade, new Vector3(0f, 0f, 0.2f), new Vector3(w, 0.08f, len), steel, lit, false, false, "v");
            VoxelFactory.Cube(rg.blade, new Vector3(0f, 0.05f, 0.2f), new Vector3(w * 0.2f, 0.04f, len * 0.95f), rg.color, lit, false, false, "v");
            VoxelFactory.Cube(rg.blade, new Vector3(0f, 0f, 0.2f + len * 0.5f + 0.15f), new Vector3(w * 0.5f, 0.08f, 0.3f), steel, lit, false, false, "v");
            if (model == 3)
                for (int i = 0; i < 4; i++)
                    VoxelFactory.Cube(rg.blade, new Vector3(0f, 0.1f, -0.8f + i * 0.6f), new Vector3(0.2f, 0.2f, 0.2f), rg.color, true, false, false, "v");
            VoxelFactory.Cube(rg.blade, new Vector3(0f, 0f, -len * 0.5f + 0.1f), new Vector3(w + 0.5f, 0.14f, 0.16f), dark, false, false, false, "v");
            VoxelFactory.Cube(rg.blade, new Vector3(0f, 0f, -len * 0.5f - 0.35f), new Vector3(0.16f, 0.14f, 0.6f), dark, false, false, false, "v");
            return rg;
        }

        void Update()
        {
            if (blade == null) return;
            float t = Time.time;
            blade.localPosition = new Vector3(0f, -0.15f + Mathf.Sin(t * 2.2f) * 0.05f, 0f);
            // A local board sways a little; a remote's follows only its state's tilt.
            if (!netTilt) blade.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 1.3f) * 2f);
            sparkT -= Time.deltaTime;
            if (sparkT > 0f || (aura == 0 && !boost)) return;
            // Aura sheds motes; the boost sheds more and brighter ones.
            sparkT = boost ? 0.03f : 0.25f / aura;
            Vector3 back = blade.position - blade.forward * 1.6f;
            Color c = boost ? Color.Lerp(color, Color.white, 0.5f) : color;
            using (NetSync.Local())
                Fx.Mote(back + Random.insideUnitSphere * 0.3f, -blade.forward * (boost ? 4f : 1f), c, new Color(c.r, c.g, c.b, 0f), boost ? 0.14f : 0.08f, 0.5f, 0f);
        }
    }
}
