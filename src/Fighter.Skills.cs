/*
 * Turns a slot press into a skill. Use sets the slot's timer or spends the ultimate charge and
 * picks an aim. It then resolves the skill at once, or stores it in the pending fields and draws a
 * telegraph for its windup. Resolve builds one HitInfo through HitOf and sends it, by skill kind,
 * to area checks, projectiles, teleports, spawned mines and holes, or heals and buffs on allies.
 * For Strikes, Use fills pendingPoints so that the points telegraphed are the same points Resolve
 * strikes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>The fighter's skills: cooldowns, telegraphed windups and each kind's effect.</summary>
    public partial class Fighter
    {
        /// <summary>
        /// Speed of this fighter's own shots; monsters use their definition's projSpeed instead
        /// (see Shoot).
        /// </summary>
        const float ShotSpeed = 22f;

        /// <summary>Uses the skill in slot 0 (basic), 1, 2 (skills) or 3 (ultimate).</summary>
        void Use(int slot)
        {
            // An empty slot returns here, before any timer or charge is touched.
            var s = weapon.skills[slot];
            if (s == null) return;
            // The basic timer is cd, floored at 0.2 s, divided by 1 + Haste: cd 0.5 with Haste
            // 0.25 gives 0.4 s. Slots 1 and 2 write cooldown[slot - 1], cut by Cdr clamped to
            // 0..0.6, so a cd of 10 never drops below 4. Slot 3 empties the ultimate charge.
            if (slot == 0) weapon.basicTimer = Mathf.Max(0.2f, s.cd) / (1f + Stat(BuffStat.Haste));
            else if (slot < 3) weapon.cooldown[slot - 1] = s.cd * (1f - Mathf.Clamp(Stat(BuffStat.Cdr), 0f, 0.6f));
            else weapon.ultCharge = 0f;
            // Uses the command's aim when its ground-plane length is above 0.1 (squared 0.01),
            // otherwise the facing; either way flattened and normalized.
            var aim = Combat.Flat(cmd.aim).sqrMagnitude > 0.01f ? Combat.Flat(cmd.aim).normalized : Combat.Flat(facing).normalized;
            busyTimer = slot == 0 ? 0.15f : 0.3f;
            if (slot == 3) Sfx.Play(Snd.UltBoom, 0.8f, 1f, 0.05f);
            // Cleared on every use so that points from an earlier Strikes cast can't be struck
            // again; only StrikePoints refills the list.
            pendingPoints.Clear();
            if (s.kind == WeaponKit.Kind.Strikes) StrikePoints(s);
            // With no windup the skill lands now and draws no telegraph. Otherwise the skill, the
            // aim taken now and the ultimate flag are stored for when the windup ends.
            if (s.windup <= 0f) { Resolve(s, aim, slot == 3); return; }
            pending = s; pendingTimer = s.windup; pendingAim = aim; pendingUlt = slot == 3;
            var p = transform.position;
            switch (s.kind)
            {
                // The cone telegraph is given twice s.width, while Resolve passes s.width
                // unchanged to Combat.Arc.
                case WeaponKit.Kind.Slash: Telegraph.Cone(p, aim, s.range, s.width * 2f, s.windup, null, this); break;
                case WeaponKit.Kind.Dash:
                case WeaponKit.Kind.Beam: Telegraph.Line(p, aim, s.range, s.width, s.windup, null, this); break;
                case WeaponKit.Kind.Spin: Telegraph.Circle(p, s.range, s.windup, null, this); break;
                // The telegraph is centred on SlamPoint now, but Resolve calls SlamPoint again, so
                // a target that moves during the windup moves the landing.
                case WeaponKit.Kind.Slam: Telegraph.Circle(SlamPoint(s, aim), s.width, s.windup, Telegraph.Heavy, this); break;
                case WeaponKit.Kind.Strikes: foreach (var q in pendingPoints) Telegraph.Circle(q, s.width, s.windup, null, this); break;
            }
        }

        /// <summary>
        /// Damage is (s.dmg + weaponPower) × damageMult × (1 + Damage stat, plus the Skill stat for
        /// the ultimate). Example: dmg 20, power 5, mult 1, Damage 0.1, ultimate with Skill 0.2
        /// gives 25 × 1.3 = 32.5.
        /// </summary>
        HitInfo HitOf(WeaponKit.Skill s, bool ult)
        {
            float dmg = (s.dmg + weaponPower) * damageMult * (1f + Stat(BuffStat.Damage) + (ult ? Stat(BuffStat.Skill) : 0f));
            return Combat.Hit(dmg, s.stun, weapon.FxColor, s.heavy ? 4f : 0f, s.heavy, ult);
        }

        Vector3 SlamPoint(WeaponKit.Skill s, Vector3 aim)
        {
            // Gives the nearest enemy's position if one is within range, else a point range ahead
            // along aim.
            var t = Combat.NearestEnemy(this, s.range);
            return t != null ? t.transform.position : transform.position + aim * s.range;
        }

        // Strikes fall on up to `count` enemies in range, or ahead when there are none.
        void StrikePoints(WeaponKit.Skill s)
        {
            // Enemies are taken in the order Combat.Enemies returns them, stopping once count
            // points are held; those out of flat range are skipped.
            foreach (var e in Combat.Enemies(this))
            {
                if (pendingPoints.Count >= s.count) break;
                if (Combat.Flat(e.transform.position - transform.position).magnitude <= s.range) pendingPoints.Add(e.transform.position);
            }
            // With no enemy in range, one point falls min(6, range) ahead along the facing, not
            // the aim.
            if (pendingPoints.Count == 0) pendingPoints.Add(transform.position + Combat.Flat(facing).normalized * Mathf.Min(6f, s.range));
        }

        /// <summary>
        /// Applies a skill's effect by kind, from the caster's position at this moment, with the
        /// hit built once here and shared by every target it reaches.
        /// </summary>
        void Resolve(WeaponKit.Skill s, Vector3 aim, bool ult)
        {
            var p = transform.position;
            var c = weapon.FxColor;
            var hit = HitOf(s, ult);
            switch (s.kind)
            {
                case WeaponKit.Kind.Slash:
                    Combat.Arc(this, p, aim, s.range, s.width, hit, s.kb);
                    Fx.Sparks(p + Vector3.up + aim * s.range * 0.6f, aim, c, 6, 8f);
                    break;
                case WeaponKit.Kind.Spin:
                    Combat.Radial(this, p, s.range, hit, s.kb);
                    Fx.Ring(p + Vector3.up * 0.1f, s.range, c, 32, 0f, 0.05f, 0.08f, 0.4f);
                    // A monster's explosion takes itself with it.
                    if (isMonster && ((monsterDef.special == MSpecial.Explode && s == weapon.skills[1]) || (monsterDef.special2 == MSpecial.Explode && s == weapon.skills[2]))) Die(null);
                    break;
                case WeaponKit.Kind.Dash:
                    // The line is hit from the start position first; StartDash then carries the
                    // fighter along it over 0.22 s.
                    Combat.Line(this, p, aim, s.range, s.width, hit, s.kb);
                    StartDash(aim, s.range, 0.22f);
                    break;
                case WeaponKit.Kind.Beam:
                    Combat.Line(this, p, aim, s.range, s.width, hit, s.kb);
                    Fx.Sparks(p + Vector3.up + aim * s.range * 0.5f, aim, c, 10, 14f);
                    break;
                case WeaponKit.Kind.Shot:
                    Shoot(aim, s, hit);
                    break;
                case WeaponKit.Kind.Volley:
                    // Fans count shots 9° apart, centred on aim: count 3 gives -9°, 0° and 9°;
                    // count 4 gives -13.5°, -4.5°, 4.5° and 13.5°.
                    for (int i = 0; i < s.count; i++)
                        Shoot(Quaternion.Euler(0f, (i - (s.count - 1) * 0.5f) * 9f, 0f) * aim, s, hit);
                    break;
                case WeaponKit.Kind.Slam:
                    {
                        var q = SlamPoint(s, aim);
                        // A target point farther than range is pulled in to range along the same
                        // direction, so the leap never exceeds the skill's range.
                        Teleport(Combat.Flat(q - p).magnitude > s.range ? p + Combat.Flat(q - p).normalized * s.range : q);
                        // The blast uses s.width as its radius and is centred on the landing spot,
                        // read after Teleport.
                        Combat.Radial(this, transform.position, s.width, hit, s.kb);
                        Fx.Ring(transform.position + Vector3.up * 0.1f, s.width, c, 32, 0f, 0.06f, 0.1f, 0.5f);
                        Sfx.Play(Snd.Land, 0.8f, 0.9f, 0.06f);
                        break;
                    }
                case WeaponKit.Kind.Strikes:
                    foreach (var q in pendingPoints)
                    {
                        Combat.Radial(this, q, s.width, hit, s.kb);
                        Fx.Lightning(q + Vector3.up * 30f, q, c, 0.4f, 10, 0.3f);
                    }
                    Sfx.Play(Snd.Thunder, 0.6f, 1.1f, 0.1f);
                    break;
                case WeaponKit.Kind.Heal:
                    SupportFx.Recorded(() =>
                    {
                        // s.dmg is used here as a fraction of each ally's own maxHp: 0.2 heals
                        // 20%. Allies includes the caster.
                        foreach (var f in Allies(s.range)) { f.Heal(s.dmg * f.maxHp); SupportFx.HealMark(f, c); }
                        SupportFx.AreaGlow(p, s.range, c);
                    });
                    break;
                case WeaponKit.Kind.Buff:
                    SupportFx.Recorded(() =>
                    {
                        // Every ally in range, the caster included, gets s.stat raised by s.dmg
                        // for 6 s.
                        foreach (var f in Allies(s.range)) f.AddBuff(s.stat, s.dmg, 6f);
                        SupportFx.AreaGlow(p, s.range, StatColor(s.stat, false));
                    });
                    break;
                case WeaponKit.Kind.Rune:
                    {
                        // The mine is placed range ahead along aim and takes this skill's hit,
                        // radius (width) and knockback.
                        var m = RuneMine.Create(this, p + aim * s.range, c, false);
                        m.hit = hit; m.radius = s.width; m.kb = s.kb;
                        break;
                    }
                case WeaponKit.Kind.Hole:
                    {
                        var b = BlackHole.Create(this, p + aim * s.range, c, false);
                        b.hit = hit; b.radius = s.width;
                        break;
                    }
                case WeaponKit.Kind.Blink:
                    {
                        // A range of 0 blinks behind the nearest enemy; a negative one leaps back.
                        var t = s.range == 0f ? Combat.NearestEnemy(this, 15f) : null;
                        // When an enemy is found, dest is bodyRadius + 1 short of it along the
                        // line from the caster. Range 0 with no enemy within 15 gives p, which is
                        // a blink in place.
                        var dest = t != null ? t.transform.position - Combat.Flat(t.transform.position - p).normalized * (t.bodyRadius + 1f)
                                             : p + aim * s.range;
                        Fx.Burst(p + Vector3.up, c, 12, 3f, 0.2f, 0.5f, 0f, 0.5f);
                        Teleport(dest);
                        Sfx.Play(Snd.Blink, 0.6f, 1.1f, 0.08f);
                        // After landing, a negative range fires the basic skill's projectile
                        // carrying this skill's hit. Otherwise a skill with damage hits a 2.5
                        // radius around the landing spot.
                        if (s.range < 0f) Shoot(aim, weapon.skills[0], hit);
                        else if (s.dmg > 0f) Combat.Radial(this, transform.position, 2.5f, hit, s.kb);
                        break;
                    }
            }
        }

        void Shoot(Vector3 dir, WeaponKit.Skill s, HitInfo hit)
        {
            // Shots spawn 1.1 up and 0.6 ahead and live range / speed seconds, floored at 0.3:
            // range 11 at 22 gives 0.5 s.
            float speed = isMonster ? monsterDef.projSpeed : ShotSpeed;
            var from = transform.position + Vector3.up * 1.1f + dir * 0.6f;
            Projectile.Spawn(this, from, dir * speed, s.width, hit, s.kb, weapon.FxColor, 0.3f, Mathf.Max(0.3f, s.range / speed));
        }

        /// <summary>Living fighters of the same team within radius, self included.</summary>
        List<Fighter> Allies(float radius)
        {
            // An ally must be non-null, alive, in the same team and group, and within radius on
            // the ground plane.
            var l = new List<Fighter>();
            foreach (var f in Combat.All)
                if (f != null && f.IsAlive && f.team == team && f.group == group
                    && Combat.Flat(f.transform.position - transform.position).magnitude <= radius) l.Add(f);
            // The caster is always in the list; it is added last if the loop did not add it.
            if (!l.Contains(this)) l.Add(this);
            return l;
        }
    }
}
