/*
 * A fighter runs one Unity component per body, updated each frame. Update asks the brain for a
 * FighterCommand, lets Act start a dodge, jump or skill, resolves a telegraphed skill when its
 * windup ends, then moves the body through Locomote and poses it in Animate. Puppets skip all of
 * that: they only glide toward the position ApplyNet last received. TakeHit applies incoming
 * damage, pushback and stun, credits the attacker through Dealt and calls Die at zero health.
 * Every stat read goes through Stat, which adds live timed buffs onto baseStat. Init or
 * InitMonster must run before the first frame, and SetupPuppet after one of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A fighter in the world or the arena: health, team, movement, weapon, hits and states,
    /// driven each frame by its brain. Remote players are puppets fed by ApplyNet.
    /// </summary>
    public partial class Fighter : MonoBehaviour
    {
        /// <summary>
        /// The int value of each member indexes baseStat, so baseStat grows with the enum
        /// automatically.
        /// </summary>
        public enum BuffStat { Damage, Defense, Haste, Move, Crit, Lifesteal, Cdr, Skill, Exp, Luck }

        /// <summary>
        /// InitMonster puts every monster on this team, so TakeHit's same-team check stops monsters
        /// from hurting each other.
        /// </summary>
        const int MonsterTeam = 99;
        /// <summary>
        /// Gravity is subtracted from vy per second, JumpSpeed is the vy a jump sets, and DodgeCd
        /// is written to weapon.cooldown[2] on each dodge.
        /// </summary>
        const float Gravity = 25f, JumpSpeed = 8.5f, DodgeCd = 0.8f;

        public string displayName = "";
        public int team, group, level = 1, weaponId;
        public Color teamColor = Color.white;
        public uint netId;
        /// <summary>
        /// remotePlayer makes TakeHit send hits over the network, and makes SwitchWeapon keep the
        /// health fraction.
        /// </summary>
        public bool isLocal, isMonster, isBoss, remotePlayer, remoteMob;
        public MonsterDef monsterDef;

        /// <summary>
        /// knockResist is clamped to 0..1 in TakeHit and scales knockback, launch and stun alike:
        /// 0.5 halves each, and 1 ignores them.
        /// </summary>
        public float hp = 100f, maxHp = 100f, damageMult = 1f, damageTakenMult = 1f, knockResist;
        /// <summary>Damage added to each hit of the weapon (the equipped item's power).</summary>
        public float weaponPower;
        /// <summary>Lasting stats (tree, ascension, equipment, the world's buffs) under the timed buffs.</summary>
        public readonly float[] baseStat = new float[System.Enum.GetValues(typeof(BuffStat)).Length];
        public Fighter lastAttacker;
        /// <summary>
        /// At -99 the time since the last hit reads as long ago at spawn. While stunTimer is
        /// positive the fighter is Busy and its command keeps only its aim.
        /// </summary>
        public float lastHurtTime = -99f, stunTimer;

        public IFighterBrain brain;
        /// <summary>
        /// The command is rebuilt each frame; it is default, with no move and no buttons, when
        /// there is no brain or the fighter is dead.
        /// </summary>
        public FighterCommand cmd;
        public CharacterController cc;
        public CharacterModel model;
        public Weapon weapon;
        public Vector3 facing = Vector3.forward;
        public float bodyRadius = 0.5f, hitHalfLen, modelYawOffset;
        /// <summary>
        /// frozen makes Update return right after ticking timers, buffs and the brain, which skips
        /// acting, windups, movement and animation.
        /// </summary>
        public bool lockFacing, frozen;
        // States set by the world: seats, water, flight, the sword board and mounts.
        public bool sitting, swimming, diving, flying, surfing, mounted;
        public MountDef mount;       // the ridden mount; null on the flying sword
        /// <summary>
        /// While diving, vertical speed is -diveInput × 4: a diveInput of 1 sinks at 4 units per
        /// second.
        /// </summary>
        public float sitHeight, diveInput;
        public Quaternion flyTilt = Quaternion.identity;
        /// <summary>
        /// While set, Animate blends the arms and torso toward poseR, poseL and poseT instead of
        /// playing the walk swing.
        /// </summary>
        public bool hasPose;

        CharacterLook look;
        Transform weaponProp;
        /// <summary>
        /// knock is a horizontal velocity added to each move that decays over time; dashDir is the
        /// flat unit direction of the current dash.
        /// </summary>
        Vector3 knock, dashDir;
        /// <summary>
        /// busyTimer counts down in Update and keeps the fighter Busy; walkPhase drives the sine of
        /// the walk swing.
        /// </summary>
        float vy, dashTimer, dashSpeed, busyTimer, walkPhase;
        bool grounded = true, downed, puppet;
        // A telegraphed skill waiting for its windup to end.
        WeaponKit.Skill pending;
        bool pendingUlt;
        /// <summary>
        /// Counts down the windup; when it reaches zero Update calls Resolve with pendingAim and
        /// pendingUlt.
        /// </summary>
        float pendingTimer;
        Vector3 pendingAim;
        readonly List<Vector3> pendingPoints = new List<Vector3>();
        Vector3 poseR, poseL, poseT;
        float poseSpeed = 10f;
        /// <summary>
        /// The target the puppet glides toward; Teleport also sets it so a puppet does not slide
        /// back.
        /// </summary>
        Vector3 netPos;
        float netYaw;

        /// <summary>
        /// One timed buff; until is a Time.time deadline.
        /// </summary>
        class StatBuff { public BuffStat stat; public float value, until; }
        /// <summary>
        /// Several entries may share a stat, and Stat sums all of them.
        /// </summary>
        readonly List<StatBuff> buffs = new List<StatBuff>();

        public bool IsAlive => hp > 0f;
        /// <summary>
        /// Returns 0 when maxHp is zero or less, which avoids a division by zero.
        /// </summary>
        public float HpFrac => maxHp > 0f ? Mathf.Clamp01(hp / maxHp) : 0f;
        public bool Grounded => grounded;
        /// <summary>
        /// While any of these holds, Act starts nothing.
        /// </summary>
        public bool Busy => dashTimer > 0f || pending != null || busyTimer > 0f || stunTimer > 0f;
        /// <summary>
        /// Needs a skill in slot 3 and a full charge of 1.
        /// </summary>
        public bool UltReady => weapon != null && weapon.skills[3] != null && weapon.ultCharge >= 1f;
        /// <summary>Multiplier on experience earned, from Exp buffs.</summary>
        public float ExpMult => 1f + Stat(BuffStat.Exp);

        // ---- setup --------------------------------------------------------------------

        /// <summary>
        /// A humanoid fighter: name, team and its colour, look, weapon and brain. sturdy fighters
        /// (guards) shrug off half of the knockback; local marks the player's own fighter.
        /// </summary>
        public void Init(string name, int team, Color teamColor, CharacterLook look, int weaponId,
            IFighterBrain brain, bool sturdy = false, bool local = false)
        {
            displayName = name; this.team = team; this.teamColor = teamColor;
            this.brain = brain; isLocal = local;
            // sturdy fighters get knockResist 0.5.
            if (sturdy) knockResist = 0.5f;
            AddController(1.8f, 0.4f);
            // The weapon must exist before the next line reads its MaxHp.
            SwitchWeapon(weaponId);
            maxHp = weapon.MaxHp; hp = maxHp;
            // Built last because BuildWeaponProp needs the model's right hand; a null look gets a
            // random one.
            RebuildModel(look ?? CharacterLook.Random());
        }

        /// <summary>A monster from its def at a level: health and damage grow with the level.</summary>
        public void InitMonster(MonsterDef def, int level, IFighterBrain brain)
        {
            monsterDef = def; this.level = level; this.brain = brain;
            // Any one of the def's four boss flags makes this a boss.
            isMonster = true; isBoss = def.boss || def.giant || def.raid || def.dungeonBoss;
            displayName = def.name; team = MonsterTeam; teamColor = def.color;
            knockResist = def.knockResist;
            bodyRadius = def.radius * def.scale;
            // Long shapes get a half-length of 1.5 × bodyRadius: radius 1 at scale 2 gives
            // bodyRadius 2 and hitHalfLen 3.
            if (def.model == MModel.Dragon || def.model == MModel.Worm || def.model == MModel.Eel
                || def.model == MModel.Shark || def.model == MModel.Kraken)
                hitHalfLen = bodyRadius * 1.5f;
            weapon = WeaponRegistry.ForMonster(def);
            // -1 marks a monster weapon; BuildWeaponProp uses weapon ids only when they are 0 or
            // more.
            weaponId = -1;
            // Health grows 15% and damage 10% per level above 1; at level 5, hp is 1.6× the def's
            // and damageMult is 1.4.
            maxHp = def.hp * (1f + 0.15f * (level - 1)); hp = maxHp;
            damageMult = 1f + 0.1f * (level - 1);
            AddController(1.6f * def.scale, bodyRadius);
            BuildMonsterModel(def);
        }

        /// <summary>
        /// Adds the controller only once; later calls just resize it, with center at half height so
        /// its bottom sits at the transform's origin.
        /// </summary>
        void AddController(float height, float radius)
        {
            if (cc == null) cc = gameObject.AddComponent<CharacterController>();
            cc.height = height; cc.radius = radius; cc.center = Vector3.up * height * 0.5f;
        }

        /// <summary>Makes this fighter a network puppet: no brain, moved only by ApplyNet.</summary>
        public void SetupPuppet()
        {
            puppet = true; brain = null;
            netPos = transform.position;
            // With the controller off, UpdatePuppet and Locomote write the position directly.
            if (cc != null) cc.enabled = false;
        }

        public void SwitchWeapon(int id)
        {
            // Keeps the health fraction from the previous weapon; the first call, with no weapon
            // yet, uses 1.
            float frac = weapon != null ? HpFrac : 1f;
            weaponId = id;
            weapon = WeaponRegistry.Sample(id);
            // Only remote players rescale here, so 50/100 with a new MaxHp of 140 becomes 70/140.
            // Other fighters keep hp and maxHp until the caller sets them.
            if (remotePlayer) { maxHp = weapon.MaxHp; hp = maxHp * frac; }
            BuildWeaponProp();
        }

        public void RebuildModel(CharacterLook look)
        {
            // Monsters keep their block body, and a null look leaves the current model in place.
            if (look == null || isMonster) return;
            this.look = look;
            // The old model is destroyed first so only one body hangs under the transform.
            if (model != null && model.root != null) Destroy(model.root.gameObject);
            model = VoxelFactory.BuildCharacter(transform, look, teamColor);
            BuildWeaponProp();
        }

        void Start()
        {
            // isLocal is set after Init: the own weapon shows the mastery look only now.
            if (isLocal) BuildWeaponProp();
        }

        /// <summary>
        /// The weapon in the right hand; the local player's shows gold at mastery 4 and an aura
        /// at mastery 2 (Profile).
        /// </summary>
        void BuildWeaponProp()
        {
            // The prop needs a right hand to hang from; monsters get none.
            if (model == null || model.handR == null || weapon == null || isMonster) return;
            // Destroying the old prop stops props stacking when weapons switch.
            if (weaponProp != null) Destroy(weaponProp.gameObject);
            // Only the local fighter's profile is read, so other fighters always show the plain
            // colour.
            var prof = isLocal ? Profile.Current : null;
            bool golden = prof != null && weaponId >= 0 && prof.HasGoldenWeapon(weaponId);
            bool aura = prof != null && weaponId >= 0 && prof.HasAura(weaponId);
            weaponProp = VoxelFactory.Pivot(model.handR, new Vector3(0f, -0.1f, 0.05f), "Weapon");
            // A plain weapon takes its FX colour blended 40% toward mid grey.
            Color c = golden ? VoxelFactory.Hex("ffd34a") : Color.Lerp(weapon.FxColor, new Color(0.5f, 0.5f, 0.5f), 0.4f);
            // Length follows range: range 2 gives 0.6, range 10 is clamped to 1.2, and range 1 is
            // raised to 0.5.
            float len = Mathf.Clamp(weapon.PreferredRange * 0.3f, 0.5f, 1.2f);
            VoxelFactory.Cube(weaponProp, new Vector3(0f, 0f, len * 0.5f), new Vector3(0.08f, 0.08f, len), c, golden);
            // The aura is a wider cube around the blade, 10% longer, sharing its centre.
            if (aura) VoxelFactory.Cube(weaponProp, new Vector3(0f, 0f, len * 0.5f), new Vector3(0.16f, 0.16f, len * 1.1f), weapon.FxColor, true);
            // Run again so the model's renderer list includes the new cubes.
            model.CollectRenderers();
        }

        /// <summary>A blank stand-in body for a monster: a block of its colours sized by its scale.</summary>
        void BuildMonsterModel(MonsterDef def)
        {
            // The pivots copy the humanoid layout, so Animate can swing legs and arms on monsters
            // too.
            var m = new CharacterModel();
            float s = def.scale;
            m.root = VoxelFactory.Pivot(transform, Vector3.zero, "Model");
            m.hips = VoxelFactory.Pivot(m.root, new Vector3(0f, 0.5f * s, 0f), "Hips");
            m.torso = VoxelFactory.Pivot(m.hips, Vector3.zero, "Torso");
            // The torso's depth grows by hitHalfLen to match the long body.
            VoxelFactory.Cube(m.torso, Vector3.zero, new Vector3(0.9f, 0.9f, 0.9f + hitHalfLen) * s, def.color);
            m.head = VoxelFactory.Pivot(m.torso, new Vector3(0f, 0.35f * s, 0.45f * s), "Head");
            VoxelFactory.Cube(m.head, Vector3.zero, new Vector3(0.5f, 0.4f, 0.4f) * s, def.color2);
            m.armL = VoxelFactory.Pivot(m.torso, new Vector3(-0.5f * s, 0f, 0f), "ArmL");
            m.armR = VoxelFactory.Pivot(m.torso, new Vector3(0.5f * s, 0f, 0f), "ArmR");
            // Hands are the arm pivots, so nothing needs a separate hand transform.
            m.handL = m.armL; m.handR = m.armR;
            m.legL = VoxelFactory.Pivot(m.hips, new Vector3(-0.25f * s, -0.3f * s, 0f), "LegL");
            m.legR = VoxelFactory.Pivot(m.hips, new Vector3(0.25f * s, -0.3f * s, 0f), "LegR");
            VoxelFactory.Cube(m.legL, Vector3.down * 0.1f * s, new Vector3(0.25f, 0.3f, 0.25f) * s, def.color2);
            VoxelFactory.Cube(m.legR, Vector3.down * 0.1f * s, new Vector3(0.25f, 0.3f, 0.25f) * s, def.color2);
            m.CollectRenderers();
            model = m;
        }

        // ---- frame --------------------------------------------------------------------

        void Update()
        {
            float dt = Time.deltaTime;
            // Puppets get no timers, brain or movement; they animate with zero move, so there is
            // no walk swing.
            if (puppet) { UpdatePuppet(dt); Animate(dt, Vector3.zero); return; }
            // A dead fighter keeps an empty command and stays down; nothing else runs.
            if (!IsAlive) { cmd = default; LieDown(); return; }
            // A fighter whose hp has risen above zero again stands back up.
            if (downed) StandUp();
            weapon?.Tick(dt);
            if (stunTimer > 0f) stunTimer -= dt;
            if (busyTimer > 0f) busyTimer -= dt;
            // Stat already skips expired entries; pruning here only keeps the list short.
            buffs.RemoveAll(b => Time.time >= b.until);
            // The ultimate charges slowly over time; hits charge it faster (Dealt).
            if (weapon != null && !isMonster) weapon.ultCharge = Mathf.Min(1f, weapon.ultCharge + dt / 60f);

            cmd = brain != null ? brain.Tick(this) : default;
            if (frozen) return;
            // Stun or a seat strips the command to its aim alone: no move, attack, dodge or jump.
            if (stunTimer > 0f || sitting) cmd = new FighterCommand { aim = cmd.aim };

            // Facing follows the aim while attacking or during a windup, otherwise the move
            // direction. It does not follow the move during a dash, so a dodge does not turn the
            // body.
            if (!lockFacing)
            {
                var aim = Combat.Flat(cmd.aim);
                var mv = Combat.Flat(cmd.move);
                if (aim.sqrMagnitude > 0.01f && (cmd.basic || cmd.skill1 || cmd.skill2 || cmd.ult || pending != null)) facing = aim.normalized;
                else if (mv.sqrMagnitude > 0.01f && dashTimer <= 0f) facing = mv.normalized;
            }
            Act();
            // The windup counts down only after Act, so a skill begun this frame starts its full
            // timer.
            if (pending != null && (pendingTimer -= dt) <= 0f)
            {
                // pending is cleared before Resolve, so Resolve can start a new pending skill.
                var s = pending; pending = null;
                Resolve(s, pendingAim, pendingUlt);
            }
            // Runs after Act, so a jump or dash started this frame moves the body at once.
            Locomote(dt);
            Animate(dt, Combat.Flat(cmd.move));
        }

        /// <summary>Starts what the command asks: dodge, jump, ultimate, skills, basic attack.</summary>
        void Act()
        {
            if (Busy || weapon == null) return;
            // A dodge outranks everything else and ends the frame's actions.
            if (cmd.dodge && weapon.cooldown[2] <= 0f)
            {
                weapon.cooldown[2] = DodgeCd;
                var d = Combat.Flat(cmd.move).sqrMagnitude > 0.01f ? Combat.Flat(cmd.move).normalized : facing;
                // 5 units in 0.22 s gives a dash speed of about 22.7 units per second.
                StartDash(d, 5f, 0.22f);
                return;
            }
            // A jump does not return, so the same frame can also start an attack.
            if (cmd.jump && grounded && !swimming) { vy = JumpSpeed; grounded = false; }
            // Priority is ultimate, then skill 1 (cooldown[0]), then skill 2 (cooldown[1]), then
            // basic; at most one Use runs per frame.
            if (cmd.ult && UltReady) Use(3);
            else if (cmd.skill1 && weapon.cooldown[0] <= 0f) Use(1);
            else if (cmd.skill2 && weapon.cooldown[1] <= 0f) Use(2);
            else if (cmd.basic && weapon.basicTimer <= 0f) Use(0);
        }

        void Locomote(float dt)
        {
            // Base speed comes from the monster def, the weapon, or 6.5 without one; a Move stat
            // of 0.2 gives ×1.2.
            float speed = (isMonster ? monsterDef.speed : weapon != null ? weapon.MoveSpeed : 6.5f) * (1f + Stat(BuffStat.Move));
            // Mounted without a MountDef (the flying sword) moves at ×1.6.
            if (mounted) speed *= mount != null ? mount.speed : 1.6f;
            if (swimming) speed *= 0.6f;
            // A windup or busy time slows movement to 30%.
            if (pending != null || busyTimer > 0f) speed *= 0.3f;
            // Input is clamped to length 1, so diagonals are no faster.
            var v = Vector3.ClampMagnitude(Combat.Flat(cmd.move), 1f) * speed;
            // A dash replaces input velocity, and its timer counts down here rather than in
            // Update.
            if (dashTimer > 0f) { v = dashDir * dashSpeed; dashTimer -= dt; }
            v += knock;
            // Knockback decays by e^(-7dt): at 60 fps that is about ×0.89 a frame, and about 0.1%
            // remains after one second.
            knock *= Mathf.Exp(-7f * dt);

            if (flying) vy = 0f;
            else if (swimming) vy = diving ? -diveInput * 4f : 0f;
            else vy -= Gravity * dt;
            var from = transform.position;
            var delta = (v + Vector3.up * vy) * dt;
            // Moves through the controller when it is enabled; otherwise it writes the transform,
            // as for dead fighters and puppets.
            if (cc != null && cc.enabled) cc.Move(delta); else transform.position += delta;

            var pos = transform.position;
            // The arena keeps bodies inside its walls; the world has its own ground only.
            if (!WorldMode.Active) pos = Combat.ClampToArena(from, pos, bodyRadius);
            var ground = GameBounds.GroundAt;
            if (!flying)
            {
                // Without the world's ground the floor is the arena's, flat at 0.
                float g = ground != null ? ground(pos.x, pos.z) : 0f;
                // Landing snaps to the ground and zeroes only downward speed, so a launch upward
                // survives.
                if (pos.y <= g) { pos.y = g; if (vy < 0f) vy = 0f; }
                // Counts as grounded within 0.05 above the ground.
                grounded = pos.y - g < 0.05f;
            }
            else grounded = false;
            // A seat keeps the body at least at sitHeight.
            if (sitting) pos.y = Mathf.Max(pos.y, sitHeight);
            transform.position = pos;
        }

        void UpdatePuppet(float dt)
        {
            // Frame-rate independent smoothing: at 60 fps each frame closes about 18% of the gap.
            transform.position = Vector3.Lerp(transform.position, netPos, 1f - Mathf.Exp(-12f * dt));
            facing = Quaternion.Euler(0f, netYaw, 0f) * Vector3.forward;
            // Health from ApplyNet decides here whether the puppet lies down or stands.
            if (!IsAlive) LieDown(); else if (downed) StandUp();
        }

        /// <summary>Faces the model, swings limbs while walking and holds a pose when asked.</summary>
        void Animate(float dt, Vector3 move)
        {
            // Skipped while downed, so the rotation LieDown set is kept.
            if (model == null || model.root == null || downed) return;
            var f = Combat.Flat(facing).sqrMagnitude > 0.001f ? Combat.Flat(facing).normalized : Vector3.forward;
            // Order matters: it faces the flat direction, then adds the yaw offset, then the
            // flight tilt.
            model.root.rotation = Quaternion.LookRotation(f) * Quaternion.Euler(0f, modelYawOffset, 0f) * flyTilt;
            // A frame-rate independent blend factor: poseSpeed 10 at 60 fps gives about 0.15.
            float k = 1f - Mathf.Exp(-poseSpeed * dt);
            if (hasPose)
            {
                if (model.armR != null) model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(poseR), k);
                if (model.armL != null) model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(poseL), k);
                if (model.torso != null) model.torso.localRotation = Quaternion.Slerp(model.torso.localRotation, Quaternion.Euler(poseT), k);
                return;
            }
            float sw = 0f;
            // Legs swing ±35°, with the phase advancing 10 radians per second while walking on the
            // ground.
            if (move.sqrMagnitude > 0.01f && grounded && !sitting) { walkPhase += dt * 10f; sw = Mathf.Sin(walkPhase) * 35f; }
            if (model.legL != null) model.legL.localRotation = Quaternion.Euler(sitting ? -90f : sw, 0f, 0f);
            if (model.legR != null) model.legR.localRotation = Quaternion.Euler(sitting ? -90f : -sw, 0f, 0f);
            if (model.armL != null) model.armL.localRotation = Quaternion.Euler(-sw * 0.8f, 0f, 0f);
            // The right arm is raised to -120° during a windup.
            if (model.armR != null) model.armR.localRotation = Quaternion.Euler(pending != null ? -120f : sw * 0.8f, 0f, 0f);
            if (model.torso != null) model.torso.localRotation = Quaternion.identity;
        }

        void LieDown()
        {
            // Repeat calls do nothing more; downed is set even without a model, so later calls
            // skip too.
            if (downed || model == null || model.root == null) { downed = true; return; }
            downed = true;
            // Tips the root -90° about x so the body lies along its facing.
            model.root.localRotation = Quaternion.LookRotation(facing.sqrMagnitude > 0.001f ? facing : Vector3.forward) * Quaternion.Euler(-90f, 0f, 0f);
        }

        void StandUp()
        {
            downed = false;
            // The model stands again on the next Animate, which rewrites the root rotation.
            if (cc != null && !puppet) cc.enabled = true;
        }

        // ---- poses, dashes, teleports --------------------------------------------------

        /// <summary>Holds the right arm, left arm and torso at these angles, blending at speed.</summary>
        public void Pose(Vector3 rightArm, Vector3 leftArm, Vector3 torso, float speed = 10f)
        {
            hasPose = true; poseR = rightArm; poseL = leftArm; poseT = torso; poseSpeed = speed;
        }

        public void ClearPose() { hasPose = false; poseSpeed = 10f; }

        void StartDash(Vector3 dir, float dist, float time)
        {
            // Speed is distance over time, and the direction is flattened so dashes stay level.
            dashDir = Combat.Flat(dir).normalized; dashTimer = time; dashSpeed = dist / time;
        }

        /// <summary>
        /// Also drops knockback, so the fighter stops at once.
        /// </summary>
        public void StopDash() { dashTimer = 0f; knock = Vector3.zero; }

        /// <summary>Moves the fighter at once, dropping any dash, knockback and fall speed.</summary>
        public void Teleport(Vector3 pos)
        {
            StopDash(); vy = 0f;
            // The controller is switched off around the direct position write.
            bool on = cc != null && cc.enabled;
            if (cc != null) cc.enabled = false;
            transform.position = pos;
            netPos = pos;
            // Afterwards it is on for any non-puppet, even if it was off before; a puppet keeps
            // its earlier state.
            if (cc != null) cc.enabled = on || !puppet;
        }

        // ---- network ------------------------------------------------------------------

        /// <summary>
        /// The state of a puppet from the network: position and yaw (velocity, vertical speed and
        /// grounding for its motion), stun, arm and torso pose, health, ultimate charge, skill and
        /// dodge cooldowns, and whether it lives.
        /// </summary>
        public void ApplyNet(Vector3 pos, float yaw, Vector3 vel, float vy, bool grounded, bool stunned,
            bool pose, Vector3 rArm, Vector3 lArm, Vector3 torso, float hp, float ult,
            float cd1, float cd2, float cdDodge, bool alive)
        {
            // Aimed a tenth of a second ahead so the puppet does not lag behind its sender.
            netPos = pos + (vel + Vector3.up * vy) * 0.1f;
            netYaw = yaw;
            this.grounded = grounded;
            // A stun flag becomes a short 0.2 s timer, enough to keep the puppet Busy between
            // updates.
            stunTimer = stunned ? 0.2f : 0f;
            hasPose = pose; poseR = rArm; poseL = lArm; poseT = torso;
            // A living puppet never reads 0 hp, so IsAlive holds; a dead one is forced to 0 so
            // UpdatePuppet lays it down.
            this.hp = alive ? Mathf.Max(hp, 0.01f) : 0f;
            if (weapon != null)
            {
                weapon.ultCharge = ult;
                // Cooldown slots match Act: 0 is skill 1, 1 is skill 2 and 2 is the dodge.
                weapon.cooldown[0] = cd1; weapon.cooldown[1] = cd2; weapon.cooldown[2] = cdDodge;
            }
        }

        /// <summary>A fallen puppet stands up again with full health.</summary>
        public void PuppetRevive()
        {
            // Full health makes IsAlive true again; StandUp runs now rather than waiting for
            // UpdatePuppet.
            hp = maxHp;
            lastAttacker = null;
            StandUp();
        }

        // ---- hits ---------------------------------------------------------------------

        /// <summary>
        /// Takes a hit: false when it does not land (dead, same team, dodging). A remote player's
        /// puppet passes it to its owner over the network; others lose health, are pushed,
        /// launched and stunned, and die at zero.
        /// </summary>
        public bool TakeHit(HitInfo h)
        {
            if (!IsAlive) return false;
            var a = h.attacker;
            // Hits with no attacker, and hits on oneself, pass this check.
            if (a != null && a != this && a.team == team) return false;
            // Dodging gives invulnerability, except against ultimates.
            if (dashTimer > 0f && !h.ultimate && !isMonster) return false;
            if (remotePlayer)
            {
                // Only the local player's hits, where the world allows PvP, go over the network;
                // nothing is applied locally, yet the hit counts as landed.
                if (a == null || !a.isLocal || WorldMode.I == null || !WorldMode.I.CanPvp(a, this)) return false;
                WorldNet.I?.SendHit(netId, h.damage, h.knockback, h.launch, h.stun, h.heavy, h.ultimate, h.fxColor);
                Fx.Sparks(transform.position + Vector3.up * 1.1f, Vector3.up, h.fxColor, 8, 10f);
                return true;
            }
            // Defense is capped at 80%: 100 damage with Defense 0.3 deals 70, and with Defense 1.2
            // deals 20.
            float dmg = h.damage * damageTakenMult * (1f - Mathf.Clamp(Stat(BuffStat.Defense), 0f, 0.8f));
            // The crit chance is the attacker's Crit stat, and a crit deals 1.5×.
            if (a != null && a.Stat(BuffStat.Crit) > 0f && Random.value < a.Stat(BuffStat.Crit)) dmg *= 1.5f;
            hp -= dmg;
            lastHurtTime = Time.time;
            // The attacker is credited with the damage after crits.
            if (a != null && a != this) { lastAttacker = a; a.Dealt(dmg); }
            // Dummies lose health but are never pushed, launched or stunned.
            if (monsterDef == null || !monsterDef.dummy)
            {
                float push = 1f - Mathf.Clamp01(knockResist);
                knock += Combat.Flat(h.knockback) * push;
                // A launch can only raise vertical speed.
                if (h.launch > 0f) { vy = Mathf.Max(vy, h.launch * push); grounded = false; }
                // A new stun never shortens one already running.
                if (h.stun > 0f) stunTimer = Mathf.Max(stunTimer, h.stun * push);
            }
            var p = transform.position + Vector3.up * 1.2f;
            Fx.Text(Mathf.RoundToInt(dmg).ToString(), p + Vector3.up * 0.6f, h.heavy || h.ultimate ? h.fxColor : Color.white, h.heavy ? 1.2f : 0.9f, 0.8f);
            Fx.Sparks(p, h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : Vector3.up, h.fxColor, h.heavy ? 14 : 7, 10f);
            if (h.heavy) Sfx.Play(Snd.HeavyHit, 0.7f, 1f, 0.08f);
            if (isLocal && h.heavy) Fx.Shake(0.3f, 0.2f);
            // Die comes after the effects, so the killing blow still shows its number.
            if (hp <= 0f) Die(a);
            return true;
        }

        /// <summary>Credit for damage dealt: the ultimate charges and lifesteal heals.</summary>
        void Dealt(float dmg)
        {
            // 150 damage fills the ultimate; this runs even when the hit kills.
            if (weapon != null && !isMonster) weapon.ultCharge = Mathf.Min(1f, weapon.ultCharge + dmg / 150f);
            float ls = Stat(BuffStat.Lifesteal);
            // Lifesteal 0.1 on 50 damage heals 5, capped at maxHp; a dead attacker does not heal.
            if (ls > 0f && IsAlive) hp = Mathf.Min(maxHp, hp + dmg * ls);
        }

        void Die(Fighter killer)
        {
            hp = 0f;
            // Clears the windup, dash, stun and seat so nothing resumes after revival.
            pending = null; dashTimer = 0f; stunTimer = 0f; sitting = false;
            if (cc != null) cc.enabled = false;
            LieDown();
            Fx.Burst(transform.position + Vector3.up, weapon != null ? weapon.FxColor : Color.white, 16, 4f, 0.2f, 0.8f, -2f, 0.6f);
            // Only the world is told of deaths here.
            if (WorldMode.Active) WorldMode.I.OnDied(this, killer);
        }

        public void Heal(float amount)
        {
            // The dead cannot be healed, and amounts of zero or less show nothing.
            if (!IsAlive || amount <= 0f) return;
            hp = Mathf.Min(maxHp, hp + amount);
            Fx.Text("+" + Mathf.RoundToInt(amount), transform.position + Vector3.up * 2.2f, new Color(0.4f, 1f, 0.5f), 0.9f, 0.9f);
        }

        // ---- buffs --------------------------------------------------------------------

        /// <summary>The lasting stat plus the live buffs on it (0.3 = +30%).</summary>
        public float Stat(BuffStat s)
        {
            float v = baseStat[(int)s];
            // The time check ignores buffs that have expired but are not yet pruned.
            foreach (var b in buffs) if (b.stat == s && Time.time < b.until) v += b.value;
            return v;
        }

        public void AddBuff(BuffStat s, float value, float seconds)
        {
            // Buffs stack; a new one never replaces an old one.
            buffs.Add(new StatBuff { stat = s, value = value, until = Time.time + seconds });
            SupportFx.BuffMark(this, s, value);
        }

        public static Color StatColor(BuffStat s, bool debuff)
        {
            // The debuff colour overrides every stat, and Luck falls to the default green.
            if (debuff) return new Color(0.75f, 0.3f, 0.85f);
            return s switch
            {
                BuffStat.Damage => new Color(1f, 0.42f, 0.3f),
                BuffStat.Defense => new Color(0.45f, 0.7f, 1f),
                BuffStat.Haste => new Color(1f, 0.85f, 0.3f),
                BuffStat.Move => new Color(0.45f, 1f, 0.75f),
                BuffStat.Crit => new Color(1f, 0.6f, 0.2f),
                BuffStat.Lifesteal => new Color(0.9f, 0.15f, 0.3f),
                BuffStat.Cdr => new Color(0.55f, 0.85f, 1f),
                BuffStat.Skill => new Color(0.8f, 0.55f, 1f),
                BuffStat.Exp => new Color(0.78f, 0.62f, 1f),
                _ => new Color(0.4f, 1f, 0.4f),
            };
        }
    }
}
