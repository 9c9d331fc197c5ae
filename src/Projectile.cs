/*
 * Moves a shot each frame by its velocity and counts its life down. Shots made by Spawn test the
 * owner's enemies against the segment flown that frame and hit the first that is close enough.
 * They burst on a hit, on reaching the ground, or when life runs out, and they record their spawn
 * and despawn as NetSync events while recording. Copies made by SpawnVisual only fly and end
 * without bursting. byId maps network ids to live shots so Despawn can end them, and End removes
 * the entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A shot in flight: hits the first enemy it touches, or bursts on the ground or at the end of
    /// its life (onExplode). Visual copies from other players' events only fly and fade.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        /// <summary>
        /// An entry is added at spawn and removed in End; a second spawn with the same id
        /// overwrites the first.
        /// </summary>
        static readonly Dictionary<int, Projectile> byId = new Dictionary<int, Projectile>();

        public Fighter owner;
        public Vector3 velocity;
        public float radius, kb, life;
        public HitInfo hit;
        public Action<Vector3> onExplode;
        public int id;
        bool visualOnly, done;

        public static Projectile Spawn(Fighter owner, Vector3 pos, Vector3 velocity, float radius, HitInfo hit,
            float kb, Color color, float size, float life)
        {
            var p = Make(pos, velocity, color, size, life);
            p.owner = owner; p.radius = radius; p.hit = hit; p.kb = kb;
            p.id = NetSync.NewId();
            // Registered before any event is written, so a Despawn for this id can always find it.
            byId[p.id] = p;
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.SpawnProj);
                // Direction and speed are written separately, and SpawnVisual rebuilds the
                // velocity as fwd.normalized * speed. Radius, hit and knockback are not sent, so
                // the copy cannot hit.
                w.Write(p.id); w.Write(pos); w.Write(velocity.normalized); w.Write(color);
                w.Write(velocity.magnitude); w.Write(life);
            }
            return p;
        }

        /// <summary>A shot seen from another player's events: it flies but hits nothing here.</summary>
        public static Projectile SpawnVisual(int id, Vector3 pos, Vector3 fwd, Color color, float speed, float life)
        {
            // Size is not in the event, so every visual copy is drawn at 0.3.
            var p = Make(pos, fwd.normalized * speed, color, 0.3f, life);
            p.visualOnly = true; p.id = id;
            byId[id] = p;
            return p;
        }

        public static void Despawn(int id)
        {
            // The null test also catches a shot whose object is already destroyed; ending it this
            // way never bursts.
            if (byId.TryGetValue(id, out var p) && p != null) p.End(false);
        }

        static Projectile Make(Vector3 pos, Vector3 velocity, Color color, float size, float life)
        {
            var go = new GameObject("Projectile");
            go.transform.position = pos;
            VoxelFactory.Cube(go.transform, Vector3.zero, Vector3.one * size, color, true);
            var p = go.AddComponent<Projectile>();
            p.velocity = velocity; p.life = life;
            return p;
        }

        void Update()
        {
            if (done) return;
            float dt = Time.deltaTime;
            var from = transform.position;
            var to = from + velocity * dt;
            transform.position = to;
            life -= dt;
            // Visual copies skip both the hit test and the ground test and simply fade when life
            // ends.
            if (visualOnly) { if (life <= 0f) End(false); return; }
            // A shot whose owner is gone only tests ground and life.
            if (owner != null)
            {
                foreach (var f in Combat.Enemies(owner))
                {
                    // Distance from the body to the segment flown this frame, so fast shots do not skip.
                    var hitPos = Combat.HitPoint(f, to) + Vector3.up;
                    var seg = to - from;
                    // Projects the body point onto the segment. For example, from (0,0,0) to
                    // (2,0,0) with hitPos (1,1,0.5): the dot product is 2 and the squared length
                    // is 4, so t = 0.5 and near is (1,0,0). A zero-length segment uses t = 0.
                    float t = seg.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(hitPos - from, seg) / seg.sqrMagnitude) : 0f;
                    var near = from + seg * t;
                    // A hit needs both a flat distance within radius plus body radius and a height
                    // gap of at most 1.6; in the example the flat distance is 0.5 and the gap is
                    // 1.
                    if (Combat.Flat(hitPos - near).magnitude > radius + f.bodyRadius || Mathf.Abs(hitPos.y - near.y) > 1.6f) continue;
                    // Knockback follows the horizontal flight direction, scaled by kb.
                    var h = hit; h.attacker = owner; h.knockback = Combat.Flat(velocity).normalized * kb;
                    f.TakeHit(h);
                    // Only the first enemy in Enemies order that passes is hit, and the shot
                    // bursts there.
                    End(true);
                    return;
                }
            }
            var g = GameBounds.GroundAt;
            // Ground height is sampled at the new position, so a shot that dips below the terrain
            // bursts this frame.
            if (life <= 0f || (g != null && to.y <= g(to.x, to.z))) End(true);
        }

        void End(bool explode)
        {
            // Guards against ending twice, for example a Despawn event arriving after the shot
            // already ended itself.
            if (done) return;
            done = true;
            byId.Remove(id);
            if (explode) onExplode?.Invoke(transform.position);
            // Only local shots announce the end, which removes the copies other players see.
            if (!visualOnly && NetSync.Recording) NetSync.Ev(EvOp.Despawn).Write(id);
            Destroy(gameObject);
        }
    }
}
