using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A computer fighter for humanoids: closes to its weapon's preferred range, attacks, uses its
    /// skills and ultimate when ready and dodges some enemy attacks. Higher skill levels react
    /// faster and dodge more.
    /// </summary>
    public class BotBrain : IFighterBrain
    {
        public Fighter target;
        readonly int skill;
        float thinkTimer, strafeTimer;
        Vector3 strafe;

        public BotBrain(int skill) { this.skill = Mathf.Clamp(skill, 0, 3); }

        public FighterCommand Tick(Fighter f)
        {
            var cmd = new FighterCommand();
            float dt = Time.deltaTime;
            thinkTimer -= dt;
            if (thinkTimer <= 0f)
            {
                // Reaction time: 0.5 s at skill 0 down to 0.2 s at skill 3.
                thinkTimer = 0.5f - skill * 0.1f;
                if (target == null || !target.IsAlive) target = Combat.NearestEnemy(f, 30f);
            }
            if (target == null || !target.IsAlive) { target = null; return cmd; }

            var to = Combat.Flat(target.transform.position - f.transform.position);
            float dist = Mathf.Max(0f, to.magnitude - target.bodyRadius - f.bodyRadius);
            var face = to.sqrMagnitude > 0.001f ? to.normalized : f.facing;
            cmd.aim = face;
            float want = f.weapon != null ? f.weapon.PreferredRange * 0.8f : 2f;

            strafeTimer -= dt;
            if (strafeTimer <= 0f)
            {
                strafeTimer = Random.Range(0.7f, 1.6f);
                strafe = Vector3.Cross(Vector3.up, face) * (Random.value < 0.5f ? -0.6f : 0.6f);
            }
            if (dist > want) cmd.move = face;
            else if (dist < want * 0.5f) cmd.move = (-face + strafe).normalized;
            else cmd.move = strafe;

            // A busy enemy close by is attacking: dodge sideways now and then.
            if (target.Busy && dist < 4f && Random.value < 0.01f * (skill + 1)) { cmd.move = strafe.normalized; cmd.dodge = true; return cmd; }
            if (f.UltReady && dist < want + 2f) { cmd.ult = true; return cmd; }
            if (dist < want + 1.5f && Random.value < 0.02f * (skill + 1)) { if (Random.value < 0.5f) cmd.skill1 = true; else cmd.skill2 = true; }
            cmd.basic = dist <= want + 0.5f;
            return cmd;
        }
    }
}
