/*
 * Keeps the sea alive around the local player and synchronises the other players seen in the
 * world. Swimmers circle a fixed centre, and UpdateSeaLife derives their height from the wave
 * surface each frame. Floating finds follow their own cycle. ManageTreasures removes stale ones
 * and spawns new ones in deep water, UpdateTreasures bobs them, and the boat interaction ends in
 * CollectTreasure. UpdateOnline sends appearance and state packets built by BuildApp and
 * BuildState. It also shows, rebuilds or removes remote puppets and feeds them through
 * ApplyRemoteState. The PvP methods decide which hits between players count and reward kills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Vida do mar, achados flutuando e sincronização dos jogadores no mundo.</summary>
    public partial class WorldMode
    {
        /// <summary>
        /// Per-creature state: position is a point on a circle of radius around center, advanced by
        /// phase. The timer drives dolphin jumps and whale blows. Depth is an extra dive depth for
        /// kind 0 and a was-in-the-air flag for dolphins; it starts at 0 because SpawnSwimmer never
        /// sets it.
        /// </summary>
        class Swimmer { public Transform t; public Vector3 center; public int kind; public float radius, speed, phase, timer, depth; }
        /// <summary>
        /// A floating find anchored at pos. It stays until Time.time passes until, and its
        /// Interactable is registered in interactables for as long as it lives.
        /// </summary>
        class FloatTreasure
        {
            public Transform t;
            public Interactable it;
            public Vector3 pos;
            public float until;
            public bool rich;
        }

        // --- SERES MARINHOS: não decoram, vivem ---

        void SpawnSwimmer(Vector3 p, int kind)
        {
            // Kind 1 and kind 2 get their own model and name; every other kind gets the three-part
            // bird model below.
            var t = VoxelFactory.Pivot(seaRoot, p, kind == 1 ? "Dolphin" : kind == 2 ? "Whale" : "Gull");
            if (kind == 1)
            {
                var dk = VoxelFactory.Hex("8aa6c8");
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(0.5f, 0.5f, 1.6f), dk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, -0.1f, 0.95f), new Vector3(0.22f, 0.2f, 0.4f), dk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.38f, -0.1f), new Vector3(0.08f, 0.35f, 0.3f), dk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0f, -0.95f), new Vector3(0.7f, 0.08f, 0.3f), dk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, -0.16f, 0f), new Vector3(0.44f, 0.2f, 1.3f), VoxelFactory.Hex("e8eef8"), false, false, true, "v");
            }
            else if (kind == 2)
            {
                var bk = VoxelFactory.Hex("3a4a6a");
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(2.4f, 1.8f, 7f), bk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, -0.6f, 0.5f), new Vector3(2.2f, 0.6f, 5.5f), VoxelFactory.Hex("c8d0dc"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.2f, -4.2f), new Vector3(3.6f, 0.3f, 1.2f), bk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(1.4f, -0.4f, 1.5f), new Vector3(1.2f, 0.2f, 0.6f), bk, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(-1.4f, -0.4f, 1.5f), new Vector3(1.2f, 0.2f, 0.6f), bk, false, false, true, "v");
            }
            else
            {
                // gaivota: corpo, bico e asas
                VoxelFactory.Cube(t, Vector3.zero, new Vector3(0.22f, 0.18f, 0.45f), Color.white, false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.04f, 0.28f), new Vector3(0.10f, 0.08f, 0.14f), VoxelFactory.Hex("ffb23a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0.45f, 0.05f, 0f), new Vector3(0.7f, 0.04f, 0.22f), VoxelFactory.Hex("d8dce4"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(-0.45f, 0.05f, 0f), new Vector3(0.7f, 0.04f, 0.22f), VoxelFactory.Hex("d8dce4"), false, false, true, "v");
            }
            // Radius is 14 for kind 2, 8 for kind 1 and a random 10–20 otherwise. Speed is angular
            // in radians per second, so a dolphin at 0.45 laps its circle in about 14 s. The
            // random phase and timer keep creatures from moving and jumping in step.
            sea.Add(new Swimmer
            {
                t = t, center = p, kind = kind,
                radius = kind == 2 ? 14f : kind == 1 ? 8f : 10f + (float)rng.NextDouble() * 10f,
                speed = kind == 2 ? 0.08f : kind == 1 ? 0.45f : 0.35f,
                phase = (float)rng.NextDouble() * 10f, timer = (float)rng.NextDouble() * 4f
            });
        }

        /// <summary>Anima os seres do mar.</summary>
        void UpdateSeaLife(float t)
        {
            // Frame time drives phase and timers, while t (shared with WaveH) drives the waves and
            // periodic wobbles.
            float dt = Time.deltaTime;
            foreach (var s in sea)
            {
                if (s.t == null) continue;
                s.phase += s.speed * dt;
                // dir is the outward radius at the current phase, and fwd is the circle's tangent.
                // fwd is flipped by the sign of speed, so a negative speed still faces the way the
                // creature travels.
                Vector3 dir = new Vector3(Mathf.Cos(s.phase), 0f, Mathf.Sin(s.phase));
                Vector3 fwd = new Vector3(-Mathf.Sin(s.phase), 0f, Mathf.Cos(s.phase)) * Mathf.Sign(s.speed);
                Vector3 p = s.center + dir * s.radius;
                // Every kind except the flyers is placed relative to this wave height at its own
                // x/z, so it rides the swell.
                var surfaceY = WorldGen.WaterLevel + WaveH(p.x, p.z, t);
                if (s.kind == 0)
                {
                    // nada logo abaixo da superfície, na profundidade dele
                    p.y = surfaceY - s.depth - 0.4f;
                    // Sits 0.4 plus its own depth below the surface, with a ±12° yaw wiggle
                    // layered on the travel heading.
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0f, Mathf.Sin(t * 12f + s.radius) * 12f, 0f);
                }
                else if (s.kind == 1)
                {   // golfinho salta a cada poucos segundos
                    // Once the countdown goes negative it measures time into the jump. a runs 0→1
                    // over 1.1 s, and at a ≥ 1 the next jump is scheduled 3–7 s away.
                    s.timer -= dt;
                    float jump = 0f;
                    if (s.timer < 0f)
                    {
                        float a = -s.timer / 1.1f;
                        if (a >= 1f) s.timer = 3f + (float)rng.NextDouble() * 4f;
                        else
                        {
                            // Height is a half sine peaking at 2.4 when a = 0.5, about 0.55 s in.
                            // depth records whether the dolphin counts as airborne (a in
                            // 0.05–0.93), so a splash fires once when it leaves the water and once
                            // when it re-enters.
                            jump = Mathf.Sin(a * Mathf.PI) * 2.4f;
                            bool up = a > 0.05f && a < 0.93f;
                            if (up != (s.depth > 0.5f)) WaterSplash(p, 0.45f, false);
                            s.depth = up ? 1f : 0f;
                        }
                    }
                    p.y = surfaceY - 0.6f + jump;
                    s.t.position = p;
                    // The horizontal part equals linear speed (8 × 0.45 = 3.6). The vertical part
                    // is cos(aπ)·4: +4 at take-off, 0 at the apex and −4 on re-entry, so the nose
                    // tips up and then down. The fallback avoids a near-zero look vector.
                    var axis = fwd * (s.radius * Mathf.Abs(s.speed))
                        + Vector3.up * (s.timer < 0f ? Mathf.Cos(-s.timer / 1.1f * Mathf.PI) * 4f : 0f);
                    s.t.rotation = Quaternion.LookRotation(axis.sqrMagnitude > 0.01f ? axis : fwd);
                }
                else if (s.kind == 2)
                {   // baleia: muito profunda, muito devagar, e sopra de vez em quando
                    s.timer -= dt;
                    // Bobs ±0.5 around 1.4 below the surface, with radius offsetting the phase so
                    // whales don't bob together.
                    p.y = surfaceY - 1.4f + Mathf.Sin(t * 0.4f + s.radius) * 0.5f;
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd);
                    if (s.timer <= 0f)
                    {
                        // After each blow the next comes 6–12 s later. Each blow emits 24 motes
                        // rising at 5–9 units/s from above and ahead of the body.
                        s.timer = 6f + (float)rng.NextDouble() * 6f;
                        using (NetSync.Local()) for (int b = 0; b < 24; b++)
                            Fx.Mote(p + Vector3.up * 1.2f + s.t.forward * 2f,
                                Vector3.up * UnityEngine.Random.Range(5f, 9f) + UnityEngine.Random.insideUnitSphere * 1.2f,
                                Color.white, VoxelFactory.Hex("bfeaff"), 0.16f, 1.2f, 9f);
                    }
                }
                else
                {   // gaivota: voa alto, inclinada na curva, batendo as asas
                    // Flyers ignore the waves and cruise at 10 ± 2 height. They bank 18° into the
                    // turn, with the sign of speed choosing the side.
                    p.y = 10f + Mathf.Sin(t * 0.7f + s.radius) * 2f;
                    s.t.position = p;
                    s.t.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0f, 0f, Mathf.Sign(s.speed) * -18f);
                    float breath = Mathf.Sin(t * 9f + s.radius) * 0.06f;
                    // Vertical scale pulses between 0.76 and 1.24 at 9 rad/s as the wing-beat
                    // effect.
                    s.t.localScale = new Vector3(1f, 1f + breath * 4f, 1f);
                }
            }
        }

        /// <summary>Fora do raio profundo e do alcance do olhar, os achados somem em silêncio.</summary>
        void ManageTreasures(Vector3 pp)
        {
            // Walks backwards so RemoveAt doesn't skip the next entry. A find goes when its object
            // is gone, its 300 s life has run out, or it is more than 160 from pp by Combat.Flat
            // distance.
            for (int i = treasures.Count - 1; i >= 0; i--)
            {
                var fb = treasures[i];
                if (fb.t == null || Time.time > fb.until || Combat.Flat(fb.pos - pp).magnitude > 160f)
                {
                    // RemoveTreasure clears the scene object and the interaction, and the list
                    // entry is dropped here.
                    RemoveTreasure(fb);
                    treasures.RemoveAt(i);
                }
            }
            // Até 3 achados distantes ao mesmo tempo
            treasureTimer--;
            // treasureTimer drops by one per call rather than by seconds, so the 50–120 reset
            // below counts calls. The countdown keeps running even while three finds already
            // exist.
            if (treasureTimer > 0f || treasures.Count >= 3 || !NearSea(pp)) return;
            // The timer resets before the search, so if all 20 tries miss deep water the next
            // attempt waits a full interval.
            treasureTimer = 50f + (float)rng.NextDouble() * 70f;
            // ancora num ponto de mar profundo
            for (int attempt = 0; attempt < 20; attempt++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                float dist = 35f + (float)rng.NextDouble() * 70f;
                // Candidates lie 35–105 from the player in a random direction. y is only a
                // placeholder, since UpdateTreasures sets the real height from the waves.
                var p = new Vector3(pp.x + Mathf.Cos(a) * dist, 1f, pp.z + Mathf.Sin(a) * dist);
                if (!gen.IsDeep(p.x, p.z)) continue;
                // The first deep point wins, and one find in four is the rich kind.
                SpawnTreasure(p, rng.NextDouble() < 0.25);
                Fx.Text("Algo brilha no mar...", pp + Vector3.up * 2.6f, VoxelFactory.Hex("ffd37a"), 0.9f, 2f);
                return;
            }
        }

        /// <summary>
        /// Builds the model, lifetime and boat interaction for one find and registers it in both
        /// lists; RemoveTreasure undoes both registrations.
        /// </summary>
        void SpawnTreasure(Vector3 p, bool rich)
        {
            var t = VoxelFactory.Pivot(seaRoot, p, "FloatingTreasure");
            if (rich)
            { // baú fechado com borda de ouro
                VoxelFactory.Cube(t, new Vector3(0f, 0.3f, 0f), new Vector3(1.1f, 0.7f, 0.8f), VoxelFactory.Hex("8a5a32"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.72f, 0f), new Vector3(1.2f, 0.2f, 0.9f), VoxelFactory.Hex("e8b84a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.4f, 0.42f), new Vector3(0.18f, 0.22f, 0.04f), VoxelFactory.Hex("fff1a8"), true, false, true, "v");
            }
            else
            { // barril
                VoxelFactory.Cube(t, new Vector3(0f, 0.35f, 0f), new Vector3(0.8f, 0.9f, 0.8f), VoxelFactory.Hex("9a6a3a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.55f, 0f), new Vector3(0.86f, 0.08f, 0.86f), VoxelFactory.Hex("3a3440"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0f, 0.15f, 0f), new Vector3(0.86f, 0.08f, 0.86f), VoxelFactory.Hex("3a3440"), false, false, true, "v");
            }
            // Coluna de brilho para ser vista de longe
            VoxelFactory.Cube(t, new Vector3(0f, 4f, 0f), new Vector3(0.15f, 7f, 0.15f), rich ? VoxelFactory.Hex("ffd37a") : VoxelFactory.Hex("bff6ff"), true, false, false, "v");
            // Lifetime is 300 s from spawn, after which ManageTreasures discards the find.
            var tr = new FloatTreasure { t = t, pos = p, until = Time.time + 300f, rich = rich };
            // Dá pra pescar de dentro do barco.
            tr.it = new Interactable
            {
                pos = p, radius = 5f, boatUse = true,
                prompt = rich ? "Pescar o baú do tesouro" : "Pescar o barril boiando",
                use = () => CollectTreasure(tr)
            };
            // The lambda captures tr, so using this interaction always collects this exact find.
            interactables.Add(tr.it);
            treasures.Add(tr);
        }

        /// <summary>Cada achado balança no seu lugar acompanhando a onda.</summary>
        void UpdateTreasures(float t)
        {
            // Keeps the anchor x/z fixed and sets y 0.25 below the wave surface. It adds ±8°
            // pitch/roll rocking and a slow 10°/s spin.
            foreach (var fb in treasures)
            {
                if (fb.t == null) continue;
                float wh = WorldGen.WaterLevel + WaveH(fb.pos.x, fb.pos.z, t) - 0.25f;
                fb.t.position = new Vector3(fb.pos.x, wh, fb.pos.z);
                fb.t.rotation = Quaternion.Euler(Mathf.Sin(t * 1.3f + fb.pos.x) * 8f, t * 10f, Mathf.Cos(t * 1.1f + fb.pos.z) * 8f);
                if (fb.it != null)
                    fb.it.pos = new Vector3(fb.pos.x, player != null ? player.transform.position.y : wh, fb.pos.z);
            }
        }

        void CollectTreasure(FloatTreasure fb)
        {
            // A find whose object was already destroyed gives nothing, so a second use pays no
            // double reward.
            if (fb.t == null) return;
            var p = fb.t.position;
            // Level is floored at 5. At level 10 a rich find pays 120 + 10·12 = 240 gold and a
            // barrel 40 + 10·5 = 90; at level 1 a barrel still pays 40 + 5·5 = 65.
            int lvl = Mathf.Max(Save.level, 5);
            int g = (fb.rich ? 120 : 40) + lvl * (fb.rich ? 12 : 5);
            Save.gold += g;
            Fx.Text("+" + g + " ouro", p + Vector3.up * 2.2f, Gui.Accent, 1.0f, 1.8f);
            int[] oceanMats = { 11, 9, 10, 14, 15, 5, 6 };
            int mat = oceanMats[rng.Next(oceanMats.Length)];
            // Quantity is 2–6 for a rich find and 2–4 for a barrel, added to one material picked
            // from oceanMats.
            int mn = 2 + rng.Next(fb.rich ? 5 : 3);
            Save.mats[mat] += mn;
            Fx.Text("+" + mn + " " + Materials.Names[mat], p + Vector3.up * 2.9f, Materials.Colors[mat], 0.9f, 1.8f);
            // Equipamento/runa de coleção, boa o bastante para não virar "lixão".
            if (fb.rich || rng.NextDouble() < 0.35)
            {
                // Rich finds always drop an item, barrels 35% of the time. Rarity is rolled two
                // levels above lvl and lifted to at least Rare for rich finds; 70% of drops are
                // equipment, the rest runes.
                var rar = ItemGen.RollRarity(rng, lvl + 2, fb.rich, true);
                if (fb.rich && rar < Rarity.Rare) rar = Rarity.Rare;
                Item it = rng.NextDouble() < 0.7 ? ItemGen.Equipment(rng, lvl, rar) : ItemGen.Rune(rng, lvl, rar);
                DropItem(it, p);
            }
            Fx.Burst(p + Vector3.up * 0.5f, VoxelFactory.Hex("bfeaff"), 24, 6f, 0.14f, 0.7f, 6f, 0.6f);
            Sfx.Play(Snd.Splash, 0.7f, 1.2f, 0.06f);
            Sfx.Play(Snd.Coin, 0.8f, 1.0f, 0.06f);
            // The find is removed here as well as from treasures, because collecting happens
            // outside ManageTreasures' loop. The world save then records the new gold, materials
            // and item.
            RemoveTreasure(fb);
            treasures.Remove(fb);
            WorldSave.Save();
        }

        /// <summary>Tira o achado da cena e do registro de interação.</summary>
        void RemoveTreasure(FloatTreasure fb)
        {
            // The interaction is unregistered first, so nothing can target the find once its
            // object is destroyed.
            if (fb.it != null) interactables.Remove(fb.it);
            if (fb.t != null) Destroy(fb.t.gameObject);
        }

        void ClearOcean()
        {
            // Tears down the water, surface life and dive state, then empties the creature and
            // find lists. seaRoot and waveObj become null, and waveMat/waveMesh are destroyed when
            // present.
            ClearWater();
            ClearSurfaceLife();
            ClearDive();
            sea.Clear();
            treasures.Clear();
            waveObj = null;
            seaRoot = null;
            if (waveMat != null) Destroy(waveMat);
            if (waveMesh != null) Destroy(waveMesh);
        }

        // ------------------------ JOGADORES ------------------------

        public static int RemoteTeam(int realm, int faction) =>
            realm != 1 || faction <= 0 ? 0 : 20 + faction;

        void UpdateOnline()
        {
            // Status and effect sync run before the online check, so they run even when offline.
            UpdateStatusSync();
            UpdateFxSync(); // loot/mortes/efeitos de arma chegando dos outros
            var net = WorldNet.I;
            if (!WorldNet.Online || gen == null) return;
            // Unscaled time keeps send rates steady under time-scale changes.
            float dt = Time.unscaledDeltaTime;
            if (player != null)
            {
                netAppTimer -= dt;
                if (netAppTimer <= 0f)
                {
                    // Appearance is checked once per second and sent only when its bytes differ
                    // from the last packet sent.
                    netAppTimer = 1f;
                    var app = BuildApp();
                    if (lastApp == null || !Same(app, lastApp)) { lastApp = app; net.SendApp(app); }
                }
                netStateTimer -= dt;
                if (netStateTimer <= 0f)
                {
                    // netStateTimer overshoots below zero on a slow frame. With an overshoot of
                    // 0.03 the step is 0.13, which BuildState divides by to get velocity; the 0.02
                    // floor keeps that division sane.
                    float step = 0.1f - netStateTimer;  // descanso acumulado (frame lento)
                    netStateTimer = 0.1f;
                    net.SendState(BuildState(Mathf.Max(0.02f, step)));
                }
            }
            // Só aparece quem está no mesmo reino: no mundo aberto (chão ou céu) todos
            // se veem; em masmorra/raid, só o seu grupo na mesma instância.
            foreach (var rm in net.remotes.Values)
            {
                // A remote is shown only with both packets received, in the same realm, and with a
                // state under 2.5 s real time old, while not loading. Inside a dungeon it must
                // also pass SameInstance; outside, its zone byte must be 0 or 1 (ground or sky).
                bool show = rm.state != null && rm.app != null && rm.state.Length > 2
                    && rm.state[0] == gen.realm
                    && (inDungeon ? SameInstance(rm)
                        : rm.state[1] < 2)
                    && !loading && Time.realtimeSinceStartup - rm.stateTime < 2.5f;
                if (!show)
                {
                    // A hidden remote loses its puppet and companions; if shown again later it is
                    // respawned from scratch.
                    if (rm.f != null)
                    {
                        RemoveRemote(rm.f);
                        rm.f = null;
                        ForgetRemoteCompanions(rm.id);
                    }
                    continue;
                }
                if (rm.f == null)
                {
                    rm.f = SpawnRemote(rm);
                    // A fresh spawn already uses the current appearance, so the dirty flag is
                    // cleared without rebuilding.
                    rm.appDirty = false;
                }
                else if (rm.appDirty)
                {   // mudou de classe/facção/nome ou trocou o modelo: refaz por cima
                    rm.appDirty = false;
                    rm.f.displayName = rm.name;
                    rm.f.level = rm.level;
                    rm.f.team = RemoteTeam(gen.realm, rm.faction);
                    rm.f.teamColor = RemoteColor(rm.faction);
                    if (rm.look != null) rm.f.RebuildModel(rm.look);
                    if (rm.f.weaponId != rm.weapon) rm.f.SwitchWeapon(rm.weapon);
                }
                ApplyRemoteState(rm.f, rm.state);
                SyncRemoteCompanions(rm);
                // Duelo: esquece a facção rival — só vocês dois podem se bater.
                int useTeam = rm.id == duelWith ? 99 : PkWith(player, rm.f) ? 98
                    : RemoteTeam(gen.realm, rm.faction);
                if (rm.f.team != useTeam) rm.f.team = useTeam;
            }
            // These run after all remote puppets are updated for this frame.
            UpdatePlayerInteractables();
            UpdateDuel();
            UpdateMobsNet();
        }

        /// <summary>Mesma instância: mesmo tipo (masmorra ou raid), membro do seu grupo
        /// e numa altura próxima da sua.</summary>
        bool SameInstance(WorldNet.Remote rm)
        {
            // The zone byte must be 3 in a raid or 2 in a dungeon. The length check guarantees the
            // float at offset 6 exists: after realm (0) and zone (1), x fills 2–5 and y starts at
            // 6. The remote must be a party member whose height is within 40 of the player's.
            if (rm.state[1] != (inRaid ? 3 : 2) || rm.state.Length < 14 || player == null) return false;
            if (!partyIds.Contains(rm.id)) return false;
            return Mathf.Abs(BitConverter.ToSingle(rm.state, 6) - player.transform.position.y) < 40f;
        }

        static bool Same(byte[] a, byte[] b)
        {
            // Byte-wise equality; arrays of different length are never equal.
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Only realm 1 with faction 1–3 uses the faction palette, indexed faction − 1. Everything
        /// else gets one fixed light blue.
        /// </summary>
        Color RemoteColor(int faction) =>
            (gen == null || gen.realm != 1 || faction < 1 || faction > 3)
                ? new Color(0.55f, 0.82f, 1f) : WorldGen.FactionColors[faction - 1];

        /// <summary>
        /// The write order here is the appearance wire layout, so reordering or resizing a field
        /// changes what every peer decodes.
        /// </summary>
        byte[] BuildApp()
        {
            using var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                // Falls back to the profile name when the character has no name; the look goes out
                // as a JSON string, from Save or else the profile.
                w.Write(string.IsNullOrEmpty(Save.charName) ? Profile.Current.playerName : Save.charName);
                w.Write(JsonUtility.ToJson(Save.look ?? Profile.Current.look));
                w.Write((byte)Mathf.Clamp(Save.weapon, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.faction, 0, 3));
                // Both levels go out as 16-bit values, while the smaller settings are clamped into
                // single bytes.
                w.Write((short)Save.level);
                w.Write((short)Profile.Current.level);
                WriteCompanionApp(w);
                w.Write(Save.guildTag ?? "");
                w.Write(Save.guildName ?? "");
                w.Write(Save.guildColA); w.Write(Save.guildColB);
                w.Write((byte)Mathf.Clamp(Save.guildEmblem, 0, 255));
                // Espada: se está montada, modelo, cor, brilho e aura.
                w.Write((byte)(mySword != null ? 1 : 0));
                w.Write((byte)Mathf.Clamp(Save.swordModel, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.swordColor, 0, 255));
                w.Write((byte)Mathf.Clamp(Save.swordGlowLv, 0, 3));   // brilho (0..3)
                w.Write((byte)Mathf.Clamp(Save.swordAuraLv, 0, 3));  // aura (0..3)
                w.Flush();
                return ms.ToArray();
            }
        }

        // Estado do jogador (~10Hz): reino, zona, posição, rumo, velocidade, flags,
        // pose dos braços e do tronco, vida, altura sentado, mergulho e voo.
        byte[] BuildState(float step)
        {
            Vector3 p = player.transform.position;
            // Velocity is displacement since the last packet over the real interval. Anything
            // above 30 units/s is treated as a teleport and sent as zero so puppets don't streak
            // across the map.
            Vector3 vel = (p - netLastPos) / step;
            if (vel.sqrMagnitude > 30f * 30f) vel = Vector3.zero; // teleporte: não anima
            netLastPos = p;
            CharacterModel mdl = player.model;
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);
            // Layout: realm and zone bytes, then position, yaw, velocity, a flag byte, nine
            // arm/torso angles, HP fraction and sit height. That core is 75 bytes, and the 13-byte
            // flight trailer that follows brings the packet to 88.
            w.Write((byte)gen.realm);
            // Zone code: 3 raid, 2 dungeon, 1 sky, 0 ground; SameInstance and UpdateOnline test
            // these values.
            w.Write((byte)(inRaid ? 3 : inDungeon ? 2 : inSky ? 1 : 0));
            w.Write(p.x); w.Write(p.y); w.Write(p.z);
            // Sends only the yaw, with a forward fallback so LookRotation never gets a zero
            // vector.
            w.Write(Quaternion.LookRotation(player.facing.sqrMagnitude > 1e-3f ? player.facing : Vector3.forward).eulerAngles.y);
            w.Write(vel.x); w.Write(vel.y); w.Write(vel.z);
            byte fl = 0;
            if (player.Grounded || onBoat) fl |= 1;
            if (player.hasPose) fl |= 2;
            if (player.sitting) fl |= 4;
            if (player.swimming) fl |= 8;
            // Flag bits: 1 grounded or on a boat, 2 pose, 4 sitting, 8 swimming, 16 down or dead,
            // 32 stunned, 64 on a boat.
            if (!player.IsAlive || dead) fl |= 16; // caído/morto: outros não veem de pé sólido
            if (player.stunTimer > 0f) fl |= 32;
            if (onBoat) fl |= 64;                   // no barco
            w.Write(fl);
            // pose de braço: pra outros verem o telegraph/ataque dele mesmo na
            // hora ruim em que perdem o frame de evento discreto
            Vector3 rArm = mdl != null ? mdl.armR.localEulerAngles : Vector3.zero;
            Vector3 lArm = mdl != null ? mdl.armL.localEulerAngles : Vector3.zero;
            Vector3 tors = mdl != null ? mdl.torso.localEulerAngles : Vector3.zero;
            w.Write(rArm.x); w.Write(rArm.y); w.Write(rArm.z);
            w.Write(lArm.x); w.Write(lArm.y); w.Write(lArm.z);  // braço esq (habilidades)
            w.Write(tors.x); w.Write(tors.y); w.Write(tors.z);
            // vida (fração)
            w.Write(player.HpFrac);
            // altura sentado
            w.Write(player.sitHeight);
            // Mergulho + voo + boost
            byte tf = 0;
            if (player.diving) tf |= 1;
            if (player.flying) tf |= 2;
            if (mySword != null && mySword.boost) tf |= 4; // boost de voo aceso
            w.Write(tf);
            Vector3 tilt = player.flyTilt.eulerAngles;
            // DeltaAngle maps the 0–360 euler range into −180–180, so a pitch of 350° goes out as
            // −10°.
            w.Write(Mathf.DeltaAngle(0f, tilt.x)); w.Write(Mathf.DeltaAngle(0f, tilt.z));
            w.Write(player.diveInput);   // potência do mergulho agora
            w.Flush();
            return ms.ToArray();
        }

        void ApplyRemoteState(Fighter f, byte[] st)
        {
            // Reads fields in exactly BuildState's order; realm and zone are skipped because
            // UpdateOnline already filtered on them.
            using var r = new BinaryReader(new MemoryStream(st));
            r.ReadByte();       // reino
            r.ReadByte();       // zona do jogador
            var pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            float yaw = r.ReadSingle();
            var vel = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            byte flags = r.ReadByte();
            var rArm = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            var lArm = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            var tors = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            float hpFrac = r.ReadSingle();
            float sit = r.ReadSingle();
            // The 13-byte trailer (one flag byte plus three floats) is applied only when present.
            // A shorter packet leaves the puppet's dive and flight state as it was.
            if (r.BaseStream.Position + 13 <= r.BaseStream.Length)
            {
                byte tf = r.ReadByte();
                float pitch = r.ReadSingle(), roll = r.ReadSingle();
                f.diving = (tf & 1) != 0;
                f.flying = (tf & 2) != 0;
                f.diveInput = r.ReadSingle();
                f.flyTilt = f.flying ? Quaternion.Euler(pitch, 0f, roll) : Quaternion.identity;
                if (f.surfing && f.model != null)
                {   // espada montada: boost e inclinação seguem o remoto.
                    var rg = f.model.root.GetComponentInChildren<SwordRig>();
                    // Only a puppet riding a sword takes the boost bit, and netTilt is set on its
                    // rig.
                    if (rg != null) { rg.boost = (tf & 4) != 0; rg.netTilt = true; }
                }
            }
            bool alive = (flags & 16) == 0;
            // A puppet that was dead is revived as soon as a packet arrives without the down flag.
            if (alive && !f.IsAlive) f.PuppetRevive();      // ressuscitou: acorda o fantoche
            f.sitting = (flags & 4) != 0;
            f.sitHeight = sit;
            f.swimming = (flags & 8) != 0;
            // Horizontal and vertical velocity are passed separately, and HP is rebuilt from the
            // fraction: 0.5 × 200 max HP gives 100.
            f.ApplyNet(pos, yaw, new Vector3(vel.x, 0f, vel.z), vel.y,
                (flags & 1) != 0, (flags & 32) != 0, (flags & 2) != 0, rArm, lArm, tors,
                hpFrac * f.maxHp, 0f, 0f, 0f, 0f, alive);
        }

        /// <summary>
        /// Creates the puppet under root, keeping world position, and uses a random look when none
        /// was received. It is added to fighters, which RemoveRemote later undoes.
        /// </summary>
        Fighter SpawnRemote(WorldNet.Remote rm)
        {
            var go = new GameObject("Jogador_" + rm.name);
            go.transform.SetParent(root, true);
            var f = go.AddComponent<Fighter>();
            var look = rm.look ?? CharacterLook.Random();
            f.Init(rm.name, RemoteTeam(gen.realm, rm.faction), RemoteColor(rm.faction), look,
                rm.weapon, null);
            f.SetupPuppet();
            f.remotePlayer = true;
            f.netId = rm.id;
            f.level = rm.level;
            fighters.Add(f);
            return f;
        }

        /// <summary>Remove um fantoche de jogador: tira da lista e destrói o objeto.</summary>
        public void RemoveRemote(Fighter f)
        {
            if (f == null) return;
            fighters.Remove(f);
            Destroy(f.gameObject);
        }

        /// <summary>Quem pode bater em quem: duelo e PK valem sempre; fora isso, só no
        /// reino de facções, fora de masmorra, entre facções diferentes e nunca no mar.</summary>
        public bool CanPvp(Fighter a, Fighter b)
        {
            // Duel and PK are checked before any other rule, so they allow hits even in dungeons,
            // at sea or between members of the same faction.
            if (InDuelWith(a, b)) return true;
            if (PkWith(a, b)) return true;
            if (a == null || b == null || gen == null || gen.realm != 1 || inDungeon) return false;
            // Faction teams start at 21 (RemoteTeam gives 20 + faction), so a team under 21 means
            // no faction and no open PvP.
            if (a.team < 21 || b.team < 21 || a.team == b.team) return false;
            Vector3 pa = a.transform.position, pb = b.transform.position;
            return gen.ZoneAt(pa.x, pa.z) != Zone.Sea && gen.ZoneAt(pb.x, pb.z) != Zone.Sea;
        }

        public void ReceivePvpHit(Fighter from, float dmg, Vector3 kb, float launch,
            float stun, bool heavy, bool ult, Color c)
        {
            if (player == null || !player.IsAlive || dead) return;
            // With an attacker, CanPvp decides. A hit with no attacker is accepted only in realm
            // 1.
            if (from != null ? !CanPvp(from, player) : (gen == null || gen.realm != 1)) return;
            dmg = Mathf.Clamp(dmg, 0f, 400f);
            // Duelo: o golpe fatal deixa 1 HP e encerra o duelo.
            if (from != null && InDuelWith(from, player) && dmg * player.damageTakenMult >= player.hp - 1f)
            {
                player.hp = 1f;
                Fx.Sparks(player.transform.position + Vector3.up * 1.1f,
                    kb.sqrMagnitude > 0.01f ? kb.normalized : Vector3.up, c, 14, 14f, 0.6f, 0.3f);
                Sfx.Play(Snd.HeavyHit, 0.9f, 1.0f, 0.06f);
                LoseDuel();
                return;
            }
            player.TakeHit(new HitInfo
            {
                attacker = from, damage = dmg, knockback = kb, launch = launch,
                stun = Mathf.Min(stun, 1.5f), heavy = heavy, ultimate = ult, fxColor = c
            });
        }

        /// <summary>Crédito por derrotar outro jogador: honra, XP e aviso.</summary>
        public void PvpKillCredit(string victim)
        {
            // Each kill gives a fixed 20 honor and 60 XP. The banner uses the player's faction
            // colour, or the accent colour with no faction, and the progress is saved at once.
            int honor = 20;
            Save.honor += honor;
            Save.pvpKills++;
            GainXp(60);
            var col = Save.faction > 0 ? WorldGen.FactionColors[Save.faction - 1] : Gui.Accent;
            Fx.Banner("ABATE!", "você derrotou " + victim + "  •  +" + honor + " honra", col, 2.6f);
            AddChat("Valhar", "Você derrotou " + victim + "!", col);
            Sfx.Play(Snd.Victory, 0.7f, 1.2f, 0f);
            WorldSave.Save();
        }
    }
}
