/*
 * Makes a character model flicker: at random intervals a few of its renderers jump slightly out of
 * place and swap to unlit colors, then snap back within about a tenth of a second. Init must run
 * first, recording each renderer's shared material and local position and adding a spinning ring
 * of small cubes above the torso. Update stays idle while parts is null. Each new flicker restores
 * the previous one before starting, and Restore undoes only the indices recorded in touched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class GlitchFx : MonoBehaviour
    {
        Renderer[] parts;
        Material[] mats;
        Vector3[] basePos;
        Color c1, c2;
        Transform root, bits;
        /// <summary>
        /// Renderer indices changed by the current flicker; the same index may appear twice, which
        /// Restore handles without harm.
        /// </summary>
        readonly List<int> touched = new();
        /// <summary>
        /// A restoreAt of -1 means no restore is pending.
        /// </summary>
        float next, restoreAt = -1f;

        public void Init(CharacterModel m, Color a, Color b)
        {
            root = m.root; c1 = a; c2 = b;
            parts = m.root.GetComponentsInChildren<Renderer>();
            mats = new Material[parts.Length];
            basePos = new Vector3[parts.Length];
            for (int i = 0; i < parts.Length; i++) { mats[i] = parts[i].sharedMaterial; basePos[i] = parts[i].transform.localPosition; }
            bits = VoxelFactory.Pivot(m.torso, new Vector3(0, 0.4f, 0), "GlitchBits");
            for (int i = 0; i < 6; i++)
            {
                // Six cubes evenly spaced on a 0.55 radius circle, heights cycling -0.2, 0.05,
                // 0.3, sizes alternating 0.06 and 0.10, colors alternating a and b.
                float ang = i / 6f * Mathf.PI * 2;
                VoxelFactory.Cube(bits, new Vector3(Mathf.Cos(ang) * 0.55f, i % 3 * 0.25f - 0.2f, Mathf.Sin(ang) * 0.55f),
                    Vector3.one * (0.06f + i % 2 * 0.04f), i % 2 == 0 ? a : b, true, false, true, "v");
            }
            bits.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 120, 0);
        }

        void Update()
        {
            if (parts == null) return;
            float now = Time.time;
            // Pending restores run even when the camera is too far away for a new flicker.
            if (restoreAt > 0 && now >= restoreAt) Restore();
            if (now < next) return;
            next = now + Random.Range(0.12f, 0.6f);
            var cam = Camera.main;
            if (cam != null && (cam.transform.position - transform.position).sqrMagnitude > 50 * 50) return;

            // Clears the previous flicker first, so touched only ever holds one round of indices.
            Restore();
            int n = Random.Range(1, 4);
            for (int i = 0; i < n; i++)
            {
                int idx = Random.Range(0, parts.Length);
                if (parts[idx] == null) continue;
                touched.Add(idx);
                parts[idx].transform.localPosition = basePos[idx] + new Vector3(Random.Range(-0.12f, 0.12f), Random.Range(-0.05f, 0.05f), Random.Range(-0.08f, 0.08f));
                parts[idx].sharedMaterial = VoxelFactory.Unlit(Random.value < 0.5f ? c1 : c2);
            }
            if (Random.value < 0.25f && bits != null)
                bits.localPosition = new Vector3(Random.Range(-0.2f, 0.2f), 0.4f + Random.Range(-0.2f, 0.3f), 0);
            // Restore fires 0.05 to 0.12 seconds later, always before the next flicker at least
            // 0.12 seconds away.
            restoreAt = now + Random.Range(0.05f, 0.12f);
        }

        void Restore()
        {
            foreach (int idx in touched)
            {
                if (idx < parts.Length && parts[idx] != null)
                {
                    parts[idx].transform.localPosition = basePos[idx];
                    parts[idx].sharedMaterial = mats[idx];
                }
            }
            touched.Clear();
            restoreAt = -1f;
        }
    }
}
