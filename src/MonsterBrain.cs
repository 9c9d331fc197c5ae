/*
 * Drives a monster each frame, turning its definition, position and current target into a move,
 * aim and attack command. Targets are re-evaluated every 0.25 seconds: nearest enemy in aggro
 * range, then a recent attacker, then an ally target from WorldMode. Without a target it wanders
 * near home and heals slowly; with one it closes to a preferred distance and strafes, preferring
 * specials, then the ultimate, then timed basic attacks. Straying past the leash drops the target
 * and sends it home, healing quickly.
 */
using UnityEngine;
namespace SelvaNex
{
    public class MonsterBrain : IFighterBrain
    {
        public Vector3 home;
        public Fighter target;
        public bool returning;
        readonly MonsterDef d;
        /// <summary>
        /// attackTimer starts at 1, so the first basic attack comes at least a second after
        /// engaging.
        /// </summary>
        float thinkTimer, attackTimer = 1f, wanderTimer, strafeTimer;
        Vector3 wanderPoint, strafe;

        public MonsterBrain(MonsterDef def, Vector3 home) { d = def; this.home = home; wanderPoint = home; }

        public FighterCommand Tick(Fighter f)
        {
            var cmd = new FighterCommand();
            float dt = Time.deltaTime;
            var pos = f.transform.position;
            float homeDist = Combat.Flat(pos - home).magnitude;
            if (returning)
            {
                // While returning it heals 30% of max hp per second and does nothing else until
                // within 2.5 units of home.
                if (homeDist < 2.5f) returning = false;
                else { cmd.move = Combat.Flat(home - pos).normalized; f.hp = Mathf.Min(f.maxHp, f.hp + f.maxHp * 0.3f * dt); return cmd; }
            }

            thinkTimer -= dt;
            if (thinkTimer <= 0)
            {
                thinkTimer = 0.25f;
                // A target is dropped when dead or beyond 2.5 times aggro range, e.g. aggro 8
                // releases it past 20 units.
                if (target != null && (!target.IsAlive || Combat.Flat(target.transform.position - pos).magnitude > d.aggro * 2.5f)) target = null;
                if (target == null)
                {
                    target = Combat.NearestEnemy(f, d.aggro);
                    if (target == null && f.lastAttacker != null && f.lastAttacker.IsAlive && Time.time - f.lastHurtTime < 6f)
                        target = f.lastAttacker;
                    if (target == null && WorldMode.I != null) target = WorldMode.I.AllyTarget(f, 11f);
                }
            }

            // The return itself begins on the next Tick; this frame sends an empty command.
            if (target != null && homeDist > d.leash) { target = null; returning = true; return cmd; }

            if (target == null)
            {
                wanderTimer -= dt;
                if (wanderTimer <= 0)
                {
                    wanderTimer = Random.Range(3f, 7f);
                    var off = Random.insideUnitCircle * 6f;
                    wanderPoint = home + new Vector3(off.x, 0, off.y);
                }
                var to = Combat.Flat(wanderPoint - pos);
                // Walks at 40% speed and halts within 0.8 units of the wander point; idle healing
                // is 5% of max hp per second.
                if (to.magnitude > 0.8f) cmd.move = to.normalized * 0.4f;
                if (f.hp < f.maxHp) f.hp = Mathf.Min(f.maxHp, f.hp + f.maxHp * 0.05f * dt);
                return cmd;
            }

            var toT = Combat.Flat(target.transform.position - pos);
            // Gap between bodies: center distance 5, target radius 1 and own radius 1 gives 5 - 1
            // - 0.6 = 3.4.
            float dist = Mathf.Max(0, toT.magnitude - target.bodyRadius - f.bodyRadius * 0.6f);
            var face = toT.sqrMagnitude > 0.001f ? toT.normalized : f.facing;
            cmd.aim = face;
            bool ranged = d.basic == MAttack.Spit;
            // Melee reach grows once scale exceeds 1.25: range 2 at scale 2 becomes 3.2, with
            // preferred distance 2.4; ranged monsters hold at 7.
            float range = ranged ? d.range : d.range * Mathf.Max(1f, d.scale * 0.8f);
            float ideal = ranged ? 7f : range * 0.75f;

            strafeTimer -= dt;
            // Strafe is a sideways vector of length 0.5 whose side is rerolled every 0.8 to 1.8
            // seconds; ranged monsters back off diagonally inside 4 units.
            if (strafeTimer <= 0) { strafeTimer = Random.Range(0.8f, 1.8f); strafe = Vector3.Cross(Vector3.up, face) * (Random.value < 0.5f ? -1 : 1) * 0.5f; }
            if (dist > ideal) cmd.move = face;
            else if (ranged && dist < 4f) cmd.move = (-face + strafe).normalized;
            else cmd.move = strafe * 0.6f;

            var w = f.weapon;
            // Each ready, in-range special has a 60% chance per frame; choosing a skill or the ult
            // returns early, so attackTimer does not tick that frame.
            if (w.cooldown[0] <= 0 && UseSpecial(d.special, dist) && Random.value < 0.6f) { cmd.skill1 = true; return cmd; }
            if (d.special2 != MSpecial.None && w.cooldown[1] <= 0 && UseSpecial(d.special2, dist) && Random.value < 0.6f) { cmd.skill2 = true; return cmd; }
            if (f.UltReady) { cmd.ult = true; return cmd; }

            attackTimer -= dt;
            // Basic attacks allow 0.2 units of slack and are spaced by attackRate times a random
            // 0.85 to 1.2.
            if (attackTimer <= 0 && dist <= range + 0.2f) { cmd.basic = true; attackTimer = d.attackRate * Random.Range(0.85f, 1.2f); }
            return cmd;
        }

        /// <summary>
        /// Distance windows per special; giants cap Slam at 4.5 units, and any special not listed,
        /// including None, is never used.
        /// </summary>
        bool UseSpecial(MSpecial s, float dist)
        {
            return s switch
            {
                MSpecial.Charge => dist > 3 && dist < 10,
                MSpecial.Leap => dist > 2.5f && dist < 9,
                MSpecial.Slam => dist < (d.giant ? Mathf.Min(2.8f * d.scale, 4.5f) : 2.8f * d.scale),
                MSpecial.Volley or MSpecial.SporeRing => dist < 11f,
                MSpecial.Breath => dist < 12f,
                MSpecial.Strikes => dist < 25f,
                MSpecial.Blink => dist > 3 && dist < 13,
                MSpecial.Burrow => dist > 4 && dist < 15,
                MSpecial.Web => dist > 2 && dist < 11,
                MSpecial.Explode => dist < 2.6f,
                MSpecial.Mend => dist < 14,
                MSpecial.Summon => dist < 30,
                MSpecial.Reap => dist < 3.2f * d.scale,
                _ => false
            };
        }
    }
}
