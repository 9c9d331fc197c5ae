using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Shared combat helpers: target finding in the current arena's fighter list,
    /// hit detection shapes (arc / radial / line / point) and unified hit info.
    /// </summary>
    public static class Combat
    {
        /// <summary>
        /// Shared scratch list reused by Arc, Radial and Line, so these methods must not be called
        /// reentrantly or from more than one thread at once.
        /// </summary>
        static readonly List<Fighter> tmp = new();
        static readonly List<Fighter> empty = new();

        public static List<Fighter> All
        {
            get
            {
                // Solo open world uses its own fighter list
                if (WorldMode.Active) return WorldMode.I.fighters;
                return MatchManager.I != null ? MatchManager.I.fighters : empty;
            }
        }

        public static IEnumerable<Fighter> Enemies(Fighter self)
        {
            foreach (var f in All)
            {
                // The group check keeps targets on the same level; dead, null and same-team
                // fighters are skipped.
                if (f == null || !f.IsAlive || f.team == self.team || f.group != self.group) continue;
                // Remote player fighters are only targeted by the local fighter
                // or by monsters simulated on this client.
                if (f.remotePlayer && !self.isLocal) {
                    if (!(self.isMonster && !self.remoteMob)) continue;
                }
                // Remote mobs target nothing here; fighters far apart in height are ignored.
                if (self.remoteMob
                    || Mathf.Abs(f.transform.position.y - self.transform.position.y) >= 14f) continue;
                yield return f;
            }
        }

        public static Fighter NearestEnemy(Fighter self, float maxDist = 999f)
        {
            Fighter best = null;
            // Compared as squared flat distance to skip square roots; height is ignored.
            float bestSq = maxDist * maxDist;
            foreach (var f in Enemies(self))
            {
                float d = Flat(f.transform.position - self.transform.position).sqrMagnitude;
                if (d < bestSq) { bestSq = d; best = f; }
            }
            return best;
        }

        public static Vector3 Flat(Vector3 v) => new(v.x, 0f, v.z);

        // Point used for direction/distance checks: for elongated fighters the nearest
        // point on the forward axis from `from` (clamped to the body length), height kept.
        public static Vector3 HitPoint(Fighter f, Vector3 from)
        {
            var pos = f.transform.position;
            if (f.hitHalfLen <= 0f) return pos;
            var fwd = Flat(f.facing).sqrMagnitude > 0.001f ? Flat(f.facing).normalized : Vector3.forward;
            // Projects the attacker onto the body axis and clamps it; with hitHalfLen 1.5 and an
            // attacker 3 ahead, t becomes 1.5, the front tip.
            float t = Mathf.Clamp(Vector3.Dot(Flat(from - pos), fwd), -f.hitHalfLen, f.hitHalfLen);
            return pos + fwd * t;
        }

        // Arc of halfAngle either side of dir. origin lets callers test from a point other than self.
        // dirBlend (0..1) blends knockback direction between radial (0) and the swing forward (1).
        public static int Arc(Fighter self, Vector3 origin, Vector3 dir, float range,
            float halfAngle, HitInfo hit, float kbForce,
            HashSet<Fighter> already = null, float dirBlend = 0.5f)
        {
            dir = Flat(dir).normalized;
            int n = 0;
            tmp.Clear();
            // Enemies are copied out first because TakeHit can change the fighter list while it is
            // being walked.
            foreach (var f in Enemies(self)) tmp.Add(f);
            foreach (var f in tmp)
            {
                if (already != null && already.Contains(f)) continue;
                var hp = HitPoint(f, origin);                // nearest point of their body
                var to = Flat(hp - origin);
                float d = to.magnitude;
                if (d > range + f.bodyRadius) continue;
                // Targets within 0.6 of the origin are hit whatever the angle, so a fighter
                // standing on top of the attacker is never missed.
                if (d > 0.6f && Vector3.Angle(dir, to) > halfAngle) continue;
                // Knockback is the radial direction slerped toward the swing forward by dirBlend;
                // at zero distance the swing forward is used instead. With dirBlend 0.5 it points
                // halfway between the two.
                var kbDir = Vector3.Slerp(d > 0.01f ? to / d : dir, dir, dirBlend).normalized;
                var h = hit; h.attacker = self; h.knockback = kbDir * kbForce;
                if (f.TakeHit(h)) n++;
                // Fighters are marked even when TakeHit returns false, so the same swing does not
                // test them again.
                already?.Add(f);
            }
            return n;
        }

        public static int Radial(Fighter self, Vector3 center, float radius,
            HitInfo hit, float kbForce, HashSet<Fighter> already = null)
        {
            int n = 0;
            tmp.Clear();
            foreach (var f in Enemies(self)) tmp.Add(f);
            foreach (var f in tmp)
            {
                if (already != null && already.Contains(f)) continue;
                var to = Flat(HitPoint(f, center) - center);
                // Only 90% of the body radius counts here, so the edge of the blast is a little
                // stricter than for Arc.
                if (to.magnitude > radius + f.bodyRadius * 0.9f) continue;
                var dir = to.sqrMagnitude > 0.01f ? to.normalized : Flat(self.facing).normalized;
                var h = hit; h.attacker = self;
                // Knockback falls off linearly from full strength at the center to 65% at the rim;
                // with radius 4 and a target 2 away the factor is 0.825. The 0.1 floor stops a
                // division by zero.
                float falloff = Mathf.Lerp(1f, 0.65f, to.magnitude / Mathf.Max(0.1f, radius));
                h.knockback = dir * kbForce * falloff;
                if (f.TakeHit(h)) n++;
                already?.Add(f);
            }
            return n;
        }

        // Rectangle: distance along `dir` in [0,length], lateral distance <= width
        public static int Line(Fighter self, Vector3 origin, Vector3 dir, float length,
            float width, HitInfo hit, float kbForce)
        {
            dir = Flat(dir).normalized;
            int n = 0;
            tmp.Clear();
            foreach (var f in Enemies(self)) tmp.Add(f);
            foreach (var f in tmp)
            {
                // sample several points along their body so a long axis-pass still registers
                bool inside = false;
                // Seven samples spread evenly from tail to head, at steps of a third of
                // hitHalfLen; fighters without length use only their position.
                int samples = f.hitHalfLen > 0f ? 7 : 1;
                for (int s = 0; s < samples && !inside; s++)
                {
                    Vector3 sx = f.transform.position;
                    if (samples > 1)
                        sx += Flat(f.facing).normalized * Mathf.Lerp(-f.hitHalfLen, f.hitHalfLen, s / (samples - 1f));
                    var to = Flat(sx - origin);
                    float along = Vector3.Dot(to, dir);
                    // A small negative margin lets a target just behind the origin still be hit.
                    if (along < -0.3f || along > length + f.bodyRadius) continue;
                    if ((to - dir * along).magnitude > width + f.bodyRadius) continue;
                    inside = true;
                }
                if (!inside) continue;
                var h = hit; h.attacker = self; h.knockback = dir * kbForce;
                if (f.TakeHit(h)) n++;
            }
            return n;
        }

        // ---- tiny builders ------------------------------------------------------------

        public static HitInfo Hit(float dmg, float stun, Color fx,
            float launch = 0f, bool heavy = false, bool ult = false) => new()
            {
                damage = dmg, stun = stun, fxColor = fx,
                launch = launch, heavy = heavy, ultimate = ult
            };

        // clamp a candidate position so the body stays on the floor and outside walls
        public static Vector3 ClampToArena(Vector3 from, Vector3 to, float radius = 0.5f)
        {
            var delta = to - from;
            float dist = delta.magnitude;
            if (dist < 0.01f) return to;
            float nearest = float.MaxValue;
            // The cast starts 0.9 above the feet so low ground bumps are not treated as walls.
            foreach (var hit in Physics.SphereCastAll(from + Vector3.up * 0.9f, radius,
                    delta / dist, dist, ~0, QueryTriggerInteraction.Ignore))
            {
                // Hits at distance 0 are skipped, since they come from colliders already
                // overlapping the start and carry no usable point.
                if (hit.distance > 0f && hit.distance < nearest
                    && hit.collider.GetComponentInParent<ArenaWall>() != null)
                    nearest = hit.distance;
            }
            if (nearest < float.MaxValue)
            {
                // Stops 0.1 short of the nearest wall hit so the body does not end up touching or
                // inside it.
                to = from + (delta / dist) * Mathf.Max(0f, nearest - 0.1f);
            }
            // Keeps a 0.8 margin inside the square arena edge on both axes.
            float half = GameBounds.Half - 0.8f;
            to.x = Mathf.Clamp(to.x, -half, half);
            to.z = Mathf.Clamp(to.z, -half, half);
            if (GameBounds.GroundAt != null)
                to.y = Mathf.Max(to.y, GameBounds.GroundAt(to.x, to.z) + 0.05f);
            return to;
        }
    }
}
