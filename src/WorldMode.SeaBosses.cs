/*
 * Runs the two sea boss fights: the Kraken to the north and the ghost ship to the south-west.
 * FindSeaSpots finds one deep-water spot for each boss, once per generated world. UpdateSeaBosses
 * then moves a single summon marker to the nearest spot whose boss can be summoned. It also drives
 * each awake boss and queues its telegraphed strikes, which SeaStrike resolves against the ship
 * and the player. SummonSeaBoss builds the boss's fighter and its visual, and OnSeaBossDied pays
 * the reward and rests that spot for ten minutes. Throughout, index 0 is the Kraken and index 1
 * the ghost ship.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Chefes do mar: o Kraken ao norte e o Holandês Fantasma, invocados a bordo do galeão.</summary>
    public partial class WorldMode
    {
        /// <summary>
        /// Compared by reference with gen on every update, so a new world instance makes
        /// UpdateSeaBosses search for the spots again.
        /// </summary>
        private WorldGen seaSpotGen;   // the world the sea spots were found in
        /// <summary>
        /// The spot the summon marker stands for. It is -1 until a marker is placed. The marker's
        /// use callback reads this field when the player uses it, so moving the marker each frame
        /// also retargets the summon.
        /// </summary>
        private int seaSummonIdx = -1;

        // Kraken to the north, the ghost ship to the south-west, out past the coast.
        static readonly float[] SeaSpotAngle = { 90f, 225f };

        /// <summary>Finds, once per world, open deep water for each sea boss.</summary>
        void FindSeaSpots()
        {
            // Set first, so a world with no deep water is not searched again on every frame.
            seaSpotGen = gen;
            for (int i = 0; i < 2; i++)
            {
                // Stays false if the whole radius range fails, and then that boss never gets a
                // marker.
                seaSpotOk[i] = false;
                float a = SeaSpotAngle[i] * Mathf.Deg2Rad;
                // With these angles, 90° gives the +z direction (0, 0, 1), and 225° points between
                // -x and -z.
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // layout radii, placed through the warp like the rest of the layout
                for (float r = WorldGen.WorldRadius(1150f); r < WorldGen.WorldRadius(2400f) && !seaSpotOk[i]; r += 20f)
                {
                    // Walks outward in 20 m steps. The loop condition stops at the first spot that
                    // passes, so the nearest open water along the ray wins.
                    Vector3 p = dir * r;
                    bool open = gen.IsDeep(p.x, p.z);
                    // The point counts as open only if it is deep and so are eight points 40 m
                    // around it, one every 45°.
                    for (int k = 0; k < 8 && open; k++)
                    {
                        float b = k * Mathf.PI / 4f;
                        open = gen.IsDeep(p.x + Mathf.Cos(b) * 40f, p.z + Mathf.Sin(b) * 40f);
                    }
                    if (!open) continue;
                    // The spot sits at water level, and the boss's resting yaw is the same compass
                    // angle as its ray.
                    seaSpotOk[i] = true; seaSpot[i] = new Vector3(p.x, WorldGen.WaterLevel, p.z); seaSpotYaw[i] = SeaSpotAngle[i];
                }
            }
        }

        /// <summary>
        /// Returns null until SummonSeaBoss first creates that boss, because SeaBoss entries are
        /// made lazily.
        /// </summary>
        SeaBoss SeaBossAt(int i)
        {
            // Matches on the kraken flag alone, so the first entry of each kind is the one used.
            foreach (var sb in seaBosses) if (sb.kraken == (i == 0)) return sb;
            return null;
        }

        /// <summary>
        /// Sea bosses: the summon marker sits on the nearest free spot; a summoned boss keeps to its
        /// spot (the ghost ship circles the player's ship) and strikes at the hull after a warning.
        /// Sailing away past its leash sends it back under.
        /// </summary>
        void UpdateSeaBosses(float dt)
        {
            // Sea bosses exist only on the surface of realm 0, so nothing runs in the sky, in
            // dungeons or in other realms.
            if (gen == null || gen.realm != 0 || inSky || inDungeon || player == null) return;
            if (seaSpotGen != gen) FindSeaSpots();
            Vector3 pp = player.transform.position;
            float t = Time.time;
            // marcador de invocação
            int near = -1; float best = float.MaxValue;
            // Skips spots whose boss is already up or still resting after a death. If both are
            // out, near stays -1 and the marker is taken down.
            for (int i = 0; i < 2; i++)
            {
                if (!seaSpotOk[i]) continue;
                var sb = SeaBossAt(i);
                if (sb != null && (sb.awake || t < sb.respawnAt)) continue;
                float d = Combat.Flat(seaSpot[i] - pp).magnitude;
                if (d < best) { best = d; near = i; }
            }
            if (near >= 0)
            {
                // One interactable is created and reused, and it can only be used while sailing.
                if (seaSummonIt == null)
                    seaSummonIt = new Interactable { radius = 40f, boatUse = true, use = () => SummonSeaBoss(seaSummonIdx), available = () => onBoat };
                // The Contains check keeps the same marker from being added twice when it is
                // re-shown after being removed.
                if (!interactables.Contains(seaSummonIt)) interactables.Add(seaSummonIt);
                seaSummonIdx = near;
                var def = MonsterDefs.Get(near == 0 ? MonsterDefs.KrakenId : MonsterDefs.DavyId);
                seaSummonIt.prompt = "Desafiar " + def.name;
                // The marker is placed at the player's height, so only its horizontal position
                // follows the spot.
                seaSummonIt.pos = new Vector3(seaSpot[near].x, pp.y, seaSpot[near].z);
            }
            else if (seaSummonIt != null) interactables.Remove(seaSummonIt);

            foreach (var sb in seaBosses)
            {
                // Both sleeping bosses and dead ones (whose fighter is gone or not alive) are left
                // alone.
                if (!sb.awake || sb.f == null || !sb.f.IsAlive) continue;
                // The boss chases the ship while the player is aboard, and the player otherwise.
                Vector3 target = onBoat && boat != null ? boat.position : pp;
                // The leash is measured from the boss's home spot, not from where it is now. For
                // the ghost ship, which circles its target, this means the distance of the target
                // from home.
                if (Combat.Flat(target - sb.home).magnitude > sb.def.leash)
                {   // fugiu: o chefe volta ao fundo e se recupera
                    sb.awake = false;
                    // No respawnAt is set here, so a boss that lost its target can be challenged
                    // again at once.
                    fighters.Remove(sb.f); Destroy(sb.f.gameObject); sb.f = null;
                    if (sb.vis != null) Destroy(sb.vis.gameObject);
                    Toast(sb.def.name, "voltou para as profundezas", sb.def.color);
                    continue;
                }
                Vector3 pos = sb.home;
                if (sb.kraken)
                {
                    // The Kraken stays on its home spot and bobs 1.5 m below the surface, 0.4 m up
                    // and down.
                    pos.y = WorldGen.WaterLevel - 1.5f + Mathf.Sin(t * 0.8f) * 0.4f;
                    Vector3 look = Combat.Flat(target - sb.home);
                    // Turns only when the target is more than 1 m away flat, which avoids a
                    // jittery atan2 near zero.
                    if (look.sqrMagnitude > 1f) sb.yaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                    // Each segment pitches between 4° and 32°. Segments are chained, so the
                    // rotations add up along the tentacle, and the per-segment phase sends a wave
                    // down it.
                    foreach (var tn in sb.tents)
                        for (int s = 0; s < tn.segs.Length; s++)
                            tn.segs[s].localRotation = Quaternion.Euler(18f + Mathf.Sin(t * 1.6f + tn.phase + s * 0.7f) * 14f, 0f, 0f);
                }
                else
                {   // o navio fantasma circula o alvo a 30 m
                    // Angular speed is speed / 30 rad/s, so the ship moves at def.speed along a 30
                    // m circle. For example, a speed of 6 gives 0.2 rad/s, about 31 s per lap.
                    sb.orbitAng += dt * sb.def.speed / 30f * sb.orbitDir;
                    pos = target + new Vector3(Mathf.Cos(sb.orbitAng), 0f, Mathf.Sin(sb.orbitAng)) * 30f;
                    // If the next orbit point is not deep water, the ship reverses its orbit and
                    // holds its current position for this frame (or home if it has no visual yet).
                    if (!gen.IsDeep(pos.x, pos.z)) { sb.orbitDir = -sb.orbitDir; pos = sb.vis != null ? sb.vis.position : sb.home; }
                    pos.y = WorldGen.WaterLevel - 1f + WaveH(pos.x, pos.z, t);
                    // The tangent of the circle, times the orbit direction, points the bow along
                    // the direction of travel.
                    Vector3 tangent = new Vector3(-Mathf.Sin(sb.orbitAng), 0f, Mathf.Cos(sb.orbitAng)) * sb.orbitDir;
                    sb.yaw = Mathf.Atan2(tangent.x, tangent.z) * Mathf.Rad2Deg;
                }
                if (sb.vis != null) { sb.vis.position = pos; sb.vis.rotation = Quaternion.Euler(0f, sb.yaw, 0f); }
                // The fighter, which UpdateSeaBosses moves, rides 2 m above the visual.
                sb.f.transform.position = pos + Vector3.up * 2f;
                sb.atkCd -= dt;
                // An attack is checked only when the cooldown has run out and the target is within
                // range + 20 m of the boss's current position.
                if (sb.atkCd <= 0f && Combat.Flat(target - pos).magnitude < sb.def.range + 20f)
                {
                    sb.atkCd = sb.kraken ? 4f : 3.2f;
                    // The aim is fixed now, within ±2 m of the target. A ship that sails clear
                    // during the 1.3 s warning escapes the blow.
                    Vector3 aim = target + new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f));
                    aim.y = WorldGen.WaterLevel;
                    // The warning ring's radius, shipHalfLen + 3, matches the reach SeaStrike
                    // checks, so it shows the area that will be hit.
                    Fx.Ring(aim, 0.1f, sb.def.color, 32, shipHalfLen + 3f, 0.2f, 1.2f, 0.6f);
                    // The lambda captures this boss and this aim, so each queued strike keeps its
                    // own spot.
                    seaEvts.Add(new SeaEvt { at = t + 1.3f, sb = sb, strike = () => SeaStrike(sb, aim) });
                }
            }
            // Loops backwards so that RemoveAt does not skip the entry after a removed one.
            for (int i = seaEvts.Count - 1; i >= 0; i--)
            {
                var e = seaEvts[i];
                if (t < e.at) continue;
                seaEvts.RemoveAt(i);
                // Strikes from a boss that died or went back under are dropped without effect.
                if (e.sb.f != null && e.sb.f.IsAlive) e.strike();
            }
        }

        /// <summary>A telegraphed blow lands: a tentacle slam or a broadside on the spot.</summary>
        void SeaStrike(SeaBoss sb, Vector3 spot)
        {
            if (sb.kraken) { WaterSplash(spot, 2f, true); Fx.Shake(0.5f, 0.3f); }
            else
            {
                Fx.Sparks(sb.vis != null ? sb.vis.position + Vector3.up * 2f : spot, (spot - sb.home).normalized, VoxelFactory.Hex("8aff9a"), 10, 14f);
                Fx.Burst(spot + Vector3.up, VoxelFactory.Hex("8aff9a"), 24, 8f, 0.16f, 0.7f, 2f, 0.6f);
                Sfx.Play(Snd.Explosion, 0.8f, 0.8f, 0.06f);
            }
            // The hit area is centred on the aimed spot; the ship counts if its centre is within
            // half its length plus 3 m.
            float reach = shipHalfLen + 3f;
            if (onBoat && boat != null && Combat.Flat(boat.position - spot).magnitude < reach)
                HurtShip(sb.def.dmg * (sb.kraken ? 4f : 3f));
            if (player != null && player.IsAlive && Combat.Flat(player.transform.position - spot).magnitude < reach)
            {
                // The player takes half the boss's damage, and the hit is credited to the boss
                // fighter.
                var h = Combat.Hit(sb.def.dmg * 0.5f, 0.2f, sb.def.color, 3f, true);
                h.attacker = sb.f;
                player.TakeHit(h);
            }
        }

        /// <summary>Raises the boss of spot i; only the galleon can take on the sea bosses.</summary>
        void SummonSeaBoss(int i)
        {
            // A spot that was never found, or the -1 marker index, does nothing.
            if (i < 0 || !seaSpotOk[i] || player == null) return;
            if (!IsGalleon)
            {
                Fx.Text("Só o galeão enfrenta os chefes do mar", player.transform.position + Vector3.up * 2.6f, VoxelFactory.Hex("ff8a7a"), 0.9f, 1.8f);
                Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f);
                return;
            }
            var sb = SeaBossAt(i);
            // The SeaBoss entry is created on the first summon and reused afterwards.
            if (sb == null) { sb = new SeaBoss { kraken = i == 0 }; seaBosses.Add(sb); }
            // This blocks double summons and summons during the 600 s rest after a kill.
            if (sb.awake || Time.time < sb.respawnAt) return;
            sb.def = MonsterDefs.Get(i == 0 ? MonsterDefs.KrakenId : MonsterDefs.DavyId);
            sb.home = seaSpot[i]; sb.yaw = seaSpotYaw[i];
            // A 4 s starting cooldown gives the first strike a delay, and the ghost ship always
            // starts its orbit at angle 0, going forward.
            sb.awake = true; sb.atkCd = 4f; sb.orbitAng = 0f; sb.orbitDir = 1f;
            var go = new GameObject(sb.def.name);
            go.transform.SetParent(root, true);
            go.transform.position = sb.home + Vector3.up * 2f;
            sb.f = go.AddComponent<Fighter>();
            // The fighter starts at the definition's minimum level, and its brain is anchored to
            // the home spot.
            sb.f.InitMonster(sb.def, sb.def.lvMin, new MonsterBrain(sb.def, sb.home));
            // Frozen, because UpdateSeaBosses sets its position every frame.
            sb.f.frozen = true;
            fighters.Add(sb.f);
            // Registered as the current boss in the shared boss field.
            boss = sb.f;
            BuildSeaBossVis(sb);
            // The marker is taken down while the fight is on, and UpdateSeaBosses skips this spot
            // while the boss is awake.
            if (seaSummonIt != null) interactables.Remove(seaSummonIt);
            WaterSplash(sb.home, 3f, true);
            Fx.Banner(sb.def.name.ToUpperInvariant(), sb.kraken ? "o terror das profundezas emergiu!" : "o navio fantasma surge da névoa!", sb.def.color, 3f);
            Fx.Shake(1f, 0.6f);
            Sfx.Play(Snd.Thunder, 1f, 0.6f);
        }

        /// <summary>The boss as seen above water: a head with tentacles, or a dark ship.</summary>
        void BuildSeaBossVis(SeaBoss sb)
        {
            // Rebuilding replaces any old visual. The tentacle list is cleared so that
            // UpdateSeaBosses does not animate dead transforms.
            if (sb.vis != null) Destroy(sb.vis.gameObject);
            sb.tents.Clear();
            // Placed under seaRoot when it exists, and under the world root otherwise.
            sb.vis = VoxelFactory.Pivot(seaRoot != null ? seaRoot : root, sb.home, sb.kraken ? "Kraken" : "NavioFantasma");
            Color c = sb.def.color, c2 = sb.def.color2;
            if (sb.kraken)
            {
                VoxelFactory.Cube(sb.vis, new Vector3(0f, 3f, 0f), new Vector3(7f, 6f, 7f), c, false, false, true, "v");
                VoxelFactory.Cube(sb.vis, new Vector3(0f, 7f, -0.5f), new Vector3(5f, 3f, 5f), c, false, false, true, "v");
                foreach (float x in new[] { -1.8f, 1.8f })
                    VoxelFactory.Cube(sb.vis, new Vector3(x, 4f, 3.55f), new Vector3(1.2f, 1.2f, 0.2f), VoxelFactory.Hex("ffe24a"), true, false, false, "v");
                // Six tentacles, 60° apart, each with a different phase so they do not move in
                // step.
                for (int k = 0; k < 6; k++)
                {
                    var tn = new SeaTentacle { phase = k * 1.1f, restYaw = k * 60f };
                    tn.yaw = VoxelFactory.Pivot(sb.vis, new Vector3(0f, 0.5f, 0f), "Tentacle");
                    tn.yaw.localRotation = Quaternion.Euler(0f, tn.restYaw, 0f);
                    tn.segs = new Transform[5];
                    Transform parent = tn.yaw;
                    // The first segment starts 4 m out from the body. Each later one starts 2.2 m
                    // along its parent's z axis, just short of the parent's 2.3 m length, so the
                    // joints overlap.
                    Vector3 at = new Vector3(0f, 0f, 4f);
                    for (int s = 0; s < 5; s++)
                    {
                        var seg = VoxelFactory.Pivot(parent, at, "Seg");
                        // Width tapers by 0.22 per segment: 1.4, 1.18, 0.96, 0.74, 0.52.
                        float w = 1.4f - s * 0.22f;
                        VoxelFactory.Cube(seg, new Vector3(0f, 0f, 1.1f), new Vector3(w, w, 2.3f), s % 2 == 0 ? c : c2, false, false, true, "v");
                        // Each segment becomes the parent of the next, which makes the chain that
                        // UpdateSeaBosses bends.
                        tn.segs[s] = seg; parent = seg; at = new Vector3(0f, 0f, 2.2f);
                    }
                    sb.tents.Add(tn);
                }
            }
            else
            {
                Color wood = VoxelFactory.Hex("2a2a2e"), glow = VoxelFactory.Hex("8aff9a");
                VoxelFactory.Cube(sb.vis, new Vector3(0f, 1.2f, 0f), new Vector3(6f, 2.4f, 17f), c, false, false, true, "v");
                VoxelFactory.Cube(sb.vis, new Vector3(0f, 3.2f, -6.5f), new Vector3(6f, 2f, 4f), wood, false, false, true, "v");
                // Three masts at z = -3, 1.5 and 6. Each carries a four-strip sail with emblem 1,
                // which SailCloth registers for cloth animation.
                for (int m = 0; m < 3; m++)
                {
                    float mz = -3f + m * 4.5f;
                    VoxelFactory.Cube(sb.vis, new Vector3(0f, 8f, mz), new Vector3(0.4f, 12f, 0.4f), wood, false, false, true, "v");
                    var sail = VoxelFactory.Pivot(sb.vis, new Vector3(0f, 9f, mz + 0.3f), "SailGhost");
                    SailCloth(sail, 5.5f, 6f, 0.1f, VoxelFactory.Hex("6a7a70"), 1, glow, 4);
                }
                // Four glowing ports on each side, set 3.02 m out, just outside the 6 m wide hull.
                for (int side = -1; side <= 1; side += 2)
                    for (int k = 0; k < 4; k++)
                        VoxelFactory.Cube(sb.vis, new Vector3(side * 3.02f, 1.6f, -4.5f + k * 3f), new Vector3(0.05f, 0.4f, 0.4f), glow, true, false, false, "v");
            }
        }

        /// <summary>A sea boss fell: its reward, a hat roll, and the spot rests before the next summon.</summary>
        void OnSeaBossDied(Fighter victim)
        {
            SeaBoss sb = null;
            // Finds the SeaBoss entry that owns this fighter. If there is none, the victim is
            // still removed and the splash still plays, but no spot is rested.
            foreach (var s in seaBosses) if (s.f == victim) sb = s;
            var d = victim.monsterDef;
            Vector3 pos = victim.transform.position;
            // The body is removed after a 1.6 s delay rather than at once.
            StartCoroutine(RemoveLater(victim, 1.6f));
            if (sb != null)
            {
                // The spot rests for 600 s, and UpdateSeaBosses hides the marker until then.
                sb.awake = false; sb.f = null; sb.respawnAt = Time.time + 600f;
                if (sb.vis != null) Destroy(sb.vis.gameObject);
            }
            WaterSplash(pos, 3f, true);
            // Rewards go only to a living player within 120 m flat of the boss.
            if (player == null || !player.IsAlive || Combat.Flat(pos - player.transform.position).magnitude > 120f) return;
            int xp = MonsterDefs.Xp(d, victim.level);
            // The rolled gold has a flat 1500 added, and the kill also counts toward boss kills.
            int g = MonsterDefs.Gold(d, victim.level, rng) + 1500;
            Save.gold += g; Save.kills++; Save.bossKills++;
            Save.potions += 5;
            DropMaterial(d, pos);
            DropLoot(d, victim.level, true, pos, false);
            TryDropBossHat(d, victim.level, pos);
            Fx.Banner(d.name.ToUpperInvariant() + " FOI DERROTADO!", "+" + g + " ouro  •  +" + xp + " XP", Gui.Accent, 4f);
            Fx.Flash(Color.white, 0.6f);
            Sfx.Play(Snd.Victory, 1f, 0.9f);
            GainXp(xp);
            WorldSave.Save();
        }

        /// <summary>Over the summon prompt: who waits at this spot and what it asks for.</summary>
        void DrawSeaSummonCard()
        {
            // The card is drawn only while the focused interactable is the sea summon marker.
            if (nearest == null || nearest != seaSummonIt || seaSummonIdx < 0) return;
            var def = MonsterDefs.Get(seaSummonIdx == 0 ? MonsterDefs.KrakenId : MonsterDefs.DavyId);
            // A 520×120 card centred horizontally, with its top 150 px above 62% of the screen
            // height.
            Rect r = new Rect(Gui.W / 2f - 260, Gui.H * 0.62f - 150, 520, 120);
            Gui.Box(r, new Color(0.04f, 0.06f, 0.1f, 0.9f), def.color);
            Gui.Text(new Rect(r.x + 20, r.y + 12, r.width - 40, 30), def.name, 22, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(r.x + 20, r.y + 46, r.width - 40, 24), "Chefe do mar  •  Nv " + def.lvMin, 16, Gui.Accent, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(r.x + 20, r.y + 76, r.width - 40, 24), IsGalleon ? "Os canhões do galeão (Q / E) são sua arma." : "Só o galeão enfrenta este chefe.", 15,
                IsGalleon ? new Color(1, 1, 1, 0.75f) : VoxelFactory.Hex("ff8a7a"), TextAnchor.MiddleCenter);
        }
    }
}
