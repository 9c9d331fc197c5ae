/*
 * Plants a flat square marker just above the ground, which counts down its arm time and its life
 * each frame. Once armed, the first enemy inside the trigger distance sets off a radial hit over
 * the full radius, along with a ring effect and an explosion sound, and the rune is removed.
 * Visual-only or ownerless runes just expire.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A rune planted on the ground: it arms, then bursts when an enemy steps near.</summary>
    public class RuneMine : MonoBehaviour
    {
        public Fighter owner;
        public HitInfo hit;
        /// <summary>
        /// Defaults: arms after 0.5 s and disappears unused after 12 s.
        /// </summary>
        public float radius = 2.5f, kb = 8f, armTime = 0.5f, life = 12f;
        public Color color;
        bool visualOnly;

        /// <summary>Plants a rune; visualOnly ones (other players' events) only show.</summary>
        public static RuneMine Create(Fighter owner, Vector3 pos, Color color, bool visualOnly)
        {
            var g = GameBounds.GroundAt;
            // Lifted 0.05 above the ground at creation so the flat cube sits on the terrain.
            if (g != null) pos.y = g(pos.x, pos.z) + 0.05f;
            var go = new GameObject("RuneMine");
            go.transform.position = pos;
            VoxelFactory.Cube(go.transform, Vector3.zero, new Vector3(0.9f, 0.05f, 0.9f), color, true);
            var m = go.AddComponent<RuneMine>();
            m.owner = owner; m.color = color; m.visualOnly = visualOnly;
            // The event carries only position and colour, so other players' copies cannot deal
            // damage.
            if (!visualOnly && NetSync.Recording) NetSync.Ev(EvOp.SpawnRune).Write(pos).Write(color);
            Sfx.Play(Snd.Rune, 0.5f, 1f, 0.08f);
            return m;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            life -= dt; armTime -= dt;
            // Expiry is checked first, so a rune that runs out of life never bursts.
            if (life <= 0f) { Destroy(gameObject); return; }
            if (visualOnly || owner == null || armTime > 0f) return;
            var p = transform.position;
            foreach (var f in Combat.Enemies(owner))
            {
                // The trigger is narrower than the blast: with radius 2.5 and body radius 0.5, an
                // enemy triggers at 2.0 flat, while the blast reaches 2.5.
                if (Combat.Flat(f.transform.position - p).magnitude > radius * 0.6f + f.bodyRadius) continue;
                // One burst covers every enemy in range, and the loop stops after the first
                // trigger.
                Combat.Radial(owner, p, radius, hit, kb);
                Fx.Ring(p + Vector3.up * 0.1f, radius, color, 32, 0f, 0.06f, 0.1f, 0.5f);
                Sfx.Play(Snd.Explosion, 0.7f, 1.2f, 0.08f);
                Destroy(gameObject);
                return;
            }
        }
    }
}
