/*
 * Builds and runs the floating sky city. BuildSkyPeople places the NPCs, tavern staff, wandering
 * and seated citizens, seat prompts, practice dummies and the arena portal. BuildSkyMinimap draws
 * a top-down texture from the city's box lists. GoSky moves the player between the sky and the
 * ground. UpdateSky runs each frame to keep the player inside the rim, hide canopies that block
 * the camera, emit ambient particles and swap tavern roofs and music. UpdateComets and SpawnComet
 * animate a reused pool of night-sky comets drawn on a sphere around the camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private void BuildSkyPeople(TavernInfo tw, TavernInfo ts)
        {
            MakeNpc("Mestre Raiko", "Missões", new Vector3(-7f, SkyY, -13f),
                new CharacterLook { outfitStyle = 2, eyeStyle = 6, hairStyle = 5,
                    hairO = C("e8edf5"), outfitO = C("b8322f"), accessory = 0 },
                OpenQuestDialog);
            BuildGuildHall();
            MakeNpc("Estilista Aurora", "Boutique e guarda-roupa", new Vector3(42f, SkyY, -20.6f),
                new CharacterLook { gender = 1, hairStyle = 11, eyeStyle = 3, outfitStyle = 8,
                    skinO = C("ffe0c7"), outfitO = C("f8f4ec"), accessory = 8 },
                OpenBoutique);
            interactables.Add(new Interactable { pos = new Vector3(39f, SkyY, -25.5f), radius = 2.2f,
                prompt = "Olhar no espelho (mudar o visual)", use = OpenWardrobe });
            MakeNpc("Guia Lyra", "Dicas do reino", new Vector3(7f, SkyY, -13f),
                new CharacterLook { gender = 1, eyeStyle = 2, outfitStyle = 8, hairStyle = 1,
                    hairO = C("f2d16b"), skinO = C("ffe0c7"), outfitO = C("f8f4ec"), accentO = C("d9b75a"), accessory = 4 },
                OpenGuideDialog);
            MakeNpc("Ferreira Hana", "Forja", new Vector3(66f, SkyY, -12.6f),
                new CharacterLook { gender = 1, eyeStyle = 1, outfitStyle = 4, hairStyle = 2,
                    hairO = C("d9433f"), skinO = C("dca27a"), accessory = 1 },
                OpenSmithDialog);
            MakeNpc("Alquimista Lira", "Alquimia", new Vector3(84f, SkyY, 13.4f),
                new CharacterLook { gender = 1, eyeStyle = 4, outfitStyle = 3, hairStyle = 7,
                    skinO = C("ffe0c7"), accessory = 4 },
                OpenAlchemyDialog);
            MakeNpc("Mercador Pip", "Poções", new Vector3(55f, SkyY, 10.4f),
                new CharacterLook { hairStyle = 4, accentO = C("f0c040"), accessory = 4 },
                OpenShopDialog);
            BuildHatShopNpc();
            MakeNpc("Sábio Oru", "Habilidades", new Vector3(-24.5f, SkyY, -40f),
                new CharacterLook { outfitStyle = 3, eyeStyle = 5, hairStyle = 1,
                    skinO = C("ffe0c7"), accentO = C("63e6ff"), accessory = 6 },
                OpenSageDialog);
            // Taverns: bartender + bard inside each
            for (int i = 0; i < tavernSpots.Count; i++)
            {
                // tavernSpots and taverns are read by the same index, so taverns must hold at
                // least as many entries as tavernSpots. Each spot's Key places the bartender and
                // its Value places the bard.
                var bar = tavernSpots[i];
                var info = taverns[i];
                // Index 0 gets the male look and name and every other index gets the female one;
                // gender takes the loop index directly.
                string bname = i == 0 ? "Bram, o Taverneiro" : "Senna, a Taverneira";
                // info is declared inside the loop, so each tavern's dialog closure captures its
                // own TavernInfo rather than the last one.
                var tb = MakeNpc(bname, "Comida e bebida", bar.Key,
                    new CharacterLook { gender = i, outfitStyle = i == 0 ? 4 : 5,
                        hairStyle = i == 0 ? 4 : 2, hairO = C(i == 0 ? "8b5a35" : "f2d16b"),
                        skinO = C(i == 0 ? "dca27a" : "ffe0c7"), outfitO = C(i == 0 ? "6b4a2f" : "3d6fb5"),
                        accentO = C("f8f4ec"), accessory = 0 },
                    () => OpenTavernDialog(info));
                tb.model.root.rotation = Quaternion.Euler(0f, tavernYaw[i], 0f);
                tb.fixedFacing = true;
                // This relies on MakeNpc having just appended the bartender's interactable.
                // Anything added between these two lines would widen the wrong entry.
                interactables[interactables.Count - 1].radius = 4.2f;
                var bd = MakeNpc(i == 0 ? "Bardo Fennel" : "Bardo Liora", "Música", bar.Value,
                    new CharacterLook { gender = i, eyeStyle = 9, outfitStyle = 2,
                        hairStyle = i == 0 ? 12 : 6, hairO = C(i == 0 ? "ff9a3c" : "c8d8f0"),
                        accentO = C("d9b75a"), accessory = 2 },
                    () => OpenBardDialog(info));
                bd.bard = true;
                // A small brown voxel block is parented to the bard's left hand, so it follows the
                // hand's animation.
                VoxelFactory.Cube(bd.model.handL, new Vector3(0.15f, -0.2f, 0.25f),
                    new Vector3(0.35f, 0.5f, 0.12f), C("a87a50"), false, false, true, "v");
            }
            // Ambient citizens walking the paths
            for (int i = 0; i < 18; i++)
            {
                // Walkers start on a random node of the shared navigation graph, and cur records
                // that node's index so their path logic begins from where they were spawned.
                int n = srng.Next(navNodes.Count);
                var c = SpawnCitizen(navNodes[n], 0f, false, false, CitizenLines);
                c.nodes = navNodes;
                c.edges = navEdges;
                c.cur = n;
            }
            // Citizens sitting on some of the seats
            int seatedCount = 0;
            foreach (var sp in seats)
            {
                bool inTavern = false;
                foreach (var ti in taverns)
                    if (ti.area.Contains(new Vector2(sp.pos.x, sp.pos.z)))
                        inTavern = true;
                // Seats more than 2 units above the city floor never get seated citizens.
                if (sp.pos.y > SkyY + 2f) continue;
                // Seats inside a tavern fill with 40% chance, seats whose label mentions
                // "arquibancada" with 30%, and all others with 18%.
                double chance = inTavern ? 0.4 : (sp.label.Contains("arquibancada") ? 0.3 : 0.18);
                if (srng.NextDouble() > chance) continue;
                // The cap check comes after the roll, so srng is still advanced for every seat.
                // Because it tests > 26, counts 0 through 26 pass and at most 27 citizens are
                // seated.
                if (seatedCount > 26) continue;
                sp.taken = true;
                // Tavern patrons get the true flag on 70% of seats and use PatronLines. Outdoor
                // sitters use CitizenLines.
                SpawnCitizen(sp.pos, sp.yaw, true, inTavern && srng.NextDouble() < 0.7,
                    inTavern ? PatronLines : CitizenLines).sitHeight = sp.height;
                seatedCount++;
            }
            // Every seat gets a prompt, including seats already taken. The available check hides
            // it while a citizen holds the seat, while the player is already sitting, or when the
            // player is 2.2 or more units above or below it.
            foreach (var s in seats)
            {
                interactables.Add(new Interactable { pos = s.pos, radius = 1.4f, prompt = s.label,
                    use = () => SitDown(s),
                    available = () => !s.taken && player != null && !player.sitting &&
                        Mathf.Abs(player.transform.position.y - s.pos.y) < 2.2f });
            }
            // Practice dummies
            var dmon = MonsterDefs.Get(MonsterDefs.DummyId);
            // Four dummies stand on the corners of an 8 by 8 square.
            foreach (var p in new[] { new Vector3(-48f, SkyY, 46f), new Vector3(-44f, SkyY, 54f),
                                      new Vector3(-40f, SkyY, 46f), new Vector3(-48f, SkyY, 54f) })
            {
                var go = new GameObject("Boneco");
                go.transform.SetParent(skyRoot, true);
                go.transform.position = p + Vector3.up * 0.1f;
                var d = go.AddComponent<Fighter>();
                // The HP override comes after InitMonster, so whatever HP the dummy definition
                // gives is replaced by 5000.
                d.InitMonster(dmon, 1, new DummyBrain());
                d.maxHp = 5000f; d.hp = d.maxHp;
                d.facing = Vector3.right;
                // The dummies are added to fighters so the combat code can target them like
                // monsters.
                fighters.Add(d);
            }
            BuildArenaPortal(new Vector3(-9f, SkyY, 43f));
        }
        private void BuildArenaPortal(Vector3 pp)
        {
            var pr = VoxelFactory.Pivot(skyRoot, pp + new Vector3(0f, 2.75f, 0f), "PortalRing");
            // Sixteen cubes form an ellipse that is 2.1 wide and 2.4 tall and alternate between
            // two colours. For example, k = 4 gives an angle of π/2 and a position of (0, 2.4),
            // the top of the ring.
            for (int k = 0; k < 16; k++)
            {
                float ang = k / 16f * Mathf.PI * 2f;
                VoxelFactory.Cube(pr, new Vector3(Mathf.Cos(ang) * 2.1f, Mathf.Sin(ang) * 2.4f, 0f),
                    Vector3.one * 0.35f, k % 2 == 0 ? VoxelFactory.Hex("b46bff") : Gui.Electric,
                    true, false, true, "v");
            }
            pr.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 0f, 70f);
            // This thin flat panel fills the ring. It is placed on skyRoot, not on the spinning
            // pivot, so it stays still while the ring turns.
            VoxelFactory.Cube(skyRoot, pp + new Vector3(0f, 2.75f, 0f), new Vector3(3.8f, 4.6f, 0.1f),
                VoxelFactory.Hex("5a3aa0"), true, false, true, "v");
            SB(pp.x, 0f, pp.z, 5f, 0.25f, 2f, C("d9b75a"), false, false);
            // The portal position is kept in portalPos beyond this method.
            portalPos = pp;
            // The 3.5 radius lets the portal prompt trigger from anywhere on and around the base.
            interactables.Add(new Interactable { pos = pp, radius = 3.5f,
                prompt = "Portal do Modo Arena (PvP)", use = OpenPortalDialog });
        }
        private void BuildSkyMinimap()
        {
            // Each pixel covers one world unit, and world (0, 0) maps to the texture centre. For
            // example, world x = -3 lands in pixel column Half - 3.
            const int Half = SkyMapSize / 2;
            skyMinimap = new Texture2D(SkyMapSize, SkyMapSize, TextureFormat.RGBA32, false)
            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp,
              hideFlags = HideFlags.HideAndDontSave };
            var px = new Color32[SkyMapSize * SkyMapSize];
            // Paint keeps only boxes that overlap the band from 0.2 to 9 units above the sky
            // floor, so tall structures and undergrowth below the deck do not show. Each box's
            // colour is darkened to 85%.
            void Paint(List<WorldGen.Box> list)
            {
                foreach (var b in list)
                {
                    if (b.min.y > SkyY + 9f || b.max.y < SkyY + 0.2f) continue;
                    var col32 = (Color32)(b.col * 0.85f);
                    // Floor and Ceil make a box cover every cell it touches. A box spanning x 1.5
                    // to 3.2 fills columns 1, 2 and 3.
                    for (int z = Mathf.FloorToInt(b.min.z); z < Mathf.CeilToInt(b.max.z); z++)
                        for (int x = Mathf.FloorToInt(b.min.x); x < Mathf.CeilToInt(b.max.x); x++)
                        {
                            int px0 = x + Half, pz0 = z + Half;
                            // Cells outside the texture are dropped instead of wrapping around the
                            // pixel array.
                            if (px0 < 0 || pz0 < 0 || px0 >= SkyMapSize || pz0 >= SkyMapSize) continue;
                            px[pz0 * SkyMapSize + px0] = col32;
                        }
                }
            }
            var bg = new Color32(150, 180, 230, 255);
            // The background is written first so the boxes painted afterwards overwrite it. Pixels
            // whose centre lies inside SkyRadius take the floor colour and the rest take a flat
            // blue.
            for (int pz = 0; pz < SkyMapSize; pz++)
                for (int pxx = 0; pxx < SkyMapSize; pxx++)
                {
                    float lx = pxx - Half + 0.5f, lz = pz - Half + 0.5f;
                    px[pz * SkyMapSize + pxx] = lx * lx + lz * lz < SkyRadius * SkyRadius
                        ? (Color32)SkyFloorColor(lx, lz) : bg;
                }
            // skyDeco is painted after skyBoxes, so decorations win where the two overlap.
            Paint(skyBoxes);
            Paint(skyDeco);
            skyMinimap.SetPixels32(px);
            // Apply uploads the pixel array to the texture. Without it, SetPixels32 would not
            // appear on screen.
            skyMinimap.Apply();
        }
        public void GoSky(bool up)
        {
            // This overload never uses the portal arrival point.
            GoSky(up, false);
        }

        public void GoSky(bool up, bool atPortal)
        {
            // The dialog is cleared even when there is no player, before the early return.
            dialog = null;
            if (player == null) return;
            // The player is stood up before the teleport so they are not left in a seated state at
            // the destination.
            StandUp(false);
            WarpOut(player.transform.position, Gui.Electric);
            inSky = up;
            SetSkyVisible(up);
            // Arriving by the portal lands at SkyDescend, offset by half a unit in x and z to
            // centre it in its cell. Other trips up land at SkySpawn. Going down lands at (0.5,
            // ground height, -6).
            Vector3 dest = up
                ? (atPortal ? SkyDescend + new Vector3(0.5f, 0.55f, 0.5f) : SkySpawn)
                : new Vector3(0.5f, gen.Ground(0.5f, -6f), -6f);
            player.Teleport(dest + Vector3.up * 0.2f);
            player.facing = up ? Vector3.forward : Vector3.back;
            var cam0 = CameraRig.I;
            // The camera is snapped instead of followed, so it does not glide across the distance
            // between the two levels.
            if (cam0 != null) cam0.SnapTo(dest + Vector3.up, cam0.followDist);
            WarpIn(dest, Gui.Electric);
            Sfx.Play(Snd.Blink, 1f, 0.8f, 0.06f);
            Sfx.Play(Snd.UltCharge, 0.5f, 1.4f, 0f);
            // Monsters are despawned only on the way up. Going down leaves the spawners to
            // repopulate.
            if (up) DespawnAllMonsters();
            curZone = (Zone)255;
            UpdateZone(dest);
            Fx.Banner(up ? "HIMMELSTOR" : "DRAZYG",
                up ? "a cidade sobre a árvore do mundo  -  zona segura" : "a grande árvore  -  zona segura", Gui.Accent, 2.6f);
            visTimer = 0;
        }
        private void DespawnAllMonsters()
        {
            foreach (var sp in gen.spawns)
            {
                // Null entries for fighters already destroyed are skipped. Each live one is
                // removed from fighters before it is destroyed, so no list keeps a dead reference.
                foreach (var f in sp.alive)
                {
                    if (f == null) continue;
                    fighters.Remove(f);
                    Destroy(f.gameObject);
                }
                sp.alive.Clear();
                sp.active = false;
                // Setting respawnAt to the current time and clearing active resets each spawner to
                // an empty state.
                sp.respawnAt = Time.time;
            }
            boss = null;
        }
        private void UpdateCanopyFade(Vector3 pp)
        {
            var cam = Camera.main;
            if (cam == null) return;
            // The target point is 1.2 units above the player's feet, roughly body height. The
            // zero-length check below guards the division that builds the ray direction.
            Vector3 to = pp + Vector3.up * 1.2f - cam.transform.position;
            float dist = to.magnitude;
            if (dist < 0.01f) return;
            var ray = new Ray(cam.transform.position, to / dist);
            foreach (var r in canopies)
            {
                if (r == null) continue;
                var b = r.bounds;
                b.Expand(0.6f);
                // Canopy bounds are grown by 0.6 so foliage near the sight line also hides. A hit
                // counts only if it comes before the player, which rules out canopies behind them.
                bool between = b.IntersectRay(ray, out float enter) && enter < dist;
                // ShadowsOnly makes the blocking canopy invisible while it still casts its shadow.
                // The mode is written only when it changes.
                var want = between ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly
                    : UnityEngine.Rendering.ShadowCastingMode.On;
                if (r.shadowCastingMode != want) r.shadowCastingMode = want;
            }
        }
        private void SkyBarrier(Vector3 pp)
        {
            if (player == null) return;
            var f = new Vector2(pp.x, pp.z);
            // d is the horizontal distance from the city's centre axis, and height is ignored.
            float d = f.magnitude;
            barrierFx -= Time.deltaTime;
            // Past SkyRadius - 2.6 the player is put back at SkyRadius - 2.7 along the same
            // direction. The extra 0.1 keeps them under the trigger distance, and their height is
            // kept no lower than the floor.
            if (d > SkyRadius - 2.6f)
            {
                var n = f / d;
                var edge = n * (SkyRadius - 2.7f);
                float y = Mathf.Max(pp.y, SkyY);
                player.StopDash();
                player.Teleport(new Vector3(edge.x, y, edge.y));
                // barrierFx counts down on every call, so the rim flash plays at most once every
                // 0.4 seconds while the player presses against the edge. It is drawn on the true
                // rim at SkyRadius.
                if (barrierFx <= 0f)
                {
                    barrierFx = 0.4f;
                    using (NetSync.Local())
                    {
                        var pt = new Vector3(f.x / d * SkyRadius, SkyY + 1.2f, f.y / d * SkyRadius);
                        Fx.Burst(pt, Color.white, 14, 3f, 0.12f, 0.5f, -1f, 0.6f);
                        Fx.Ring(pt, 0.3f, C("8fe8ff"), 16, 3f, 0.4f, 0.12f, 0.35f);
                    }
                }
            }
            // Falling more than 12 units below the floor returns the player to SkySpawn.
            if (pp.y < SkyY - 12f)
            {
                player.StopDash();
                player.Teleport(SkySpawn + Vector3.up * 0.3f);
            }
        }
        private void UpdateSky(Vector3 pp)
        {
            // Outside the sky, the only work is leaving any tavern the player was still inside.
            if (!inSky)
            {
                if (curTavern != null) LeaveTavern();
                return;
            }
            SkyBarrier(pp);
            UpdateCanopyFade(pp);
            UpdateCathedralFx(pp);
            UpdateTowerFx(pp);
            UpdateSkyDecor();
            // Every 0.07 seconds a drifting mote appears within 24 units of the player. On 18% of
            // those ticks, a second mote also drifts down from 9 units up.
            celestialT -= Time.deltaTime;
            if (celestialT <= 0f)
            {
                celestialT = 0.07f;
                using (NetSync.Local())
                {
                var off = Random.insideUnitCircle * 24f;
                Fx.Mote(pp + new Vector3(off.x, Random.Range(0.4f, 7f), off.y),
                    new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(0.1f, 0.4f), Random.Range(-0.25f, 0.25f)),
                    Color.white, new Color(1f, 0.9f, 0.6f, 0f), 0.06f, 3.2f, -0.03f);
                if (Random.value < 0.18f)
                {
                    var o2 = Random.insideUnitCircle * 18f;
                    Fx.Mote(pp + new Vector3(o2.x, 9f, o2.y), new Vector3(Random.Range(-0.4f, 0.4f), -0.6f, Random.Range(-0.4f, 0.4f)),
                        Color.white, new Color(0.9f, 0.95f, 1f, 0f), 0.11f, 6f, 0.02f);
                }
                }
            }
            UpdateDescentFx(pp);
            fountainTimer -= Time.deltaTime;
            // Fountain effects run every 0.05 seconds, and only within 70 units. Comparing
            // sqrMagnitude with 70² avoids a square root.
            if (fountainTimer <= 0f && (pp - fountainTop).sqrMagnitude < 70f * 70f)
            {
                fountainTimer = 0.05f;
                using (NetSync.Local())
                {
                float fa = Random.value * Mathf.PI * 2f;
                Fx.Mote(fountainTop,
                    new Vector3(Mathf.Cos(fa) * 1.5f, 5.5f + Random.value * 2f, Mathf.Sin(fa) * 1.5f), Color.white,
                    C("63c8ee"), 0.16f, 1.3f, 9f);
                // The integer Random.Range excludes its upper bound, so the jet index runs from 0
                // to Jets - 1.
                var sp2 = FountainFx.SplashPoint(new Vector3(0f, SkyY, 0f), Random.Range(0, FountainFx.Jets));
                var j = Random.insideUnitCircle * 0.3f;
                Fx.Mote(sp2 + new Vector3(j.x, 0f, j.y), new Vector3(j.x * 4f, 2.2f + Random.value * 1.5f, j.y * 4f),
                    Color.white, C("8adcf6"), 0.1f, 0.45f, 9f);
                // celestial crystal sparkle
                if (Random.value < 0.3f)
                    Fx.Mote(skyCrystal.position + Random.insideUnitSphere * 3f,
                        Vector3.up * 0.6f, Color.white, C("63e6ff"), 0.12f, 3.2f, -0.3f);
                }
            }
            // taverns: roof down inside, fire crackling on the hearth
            TavernInfo now = null;
            // If tavern areas overlapped, the last one in the list would win.
            foreach (var ti in taverns)
                if (ti.area.Contains(new Vector2(pp.x, pp.z))) now = ti;
            // Entering a new area first leaves the old one, which puts its roof back. Areas
            // without the tavern flag only hide their roof, while taverns also start their music
            // and banner.
            if (now != curTavern)
            {
                if (curTavern != null) LeaveTavern();
                if (now != null)
                {
                    curTavern = now;
                    if (now.roof != null) now.roof.SetActive(false);
                    if (now.tavern)
                    {
                        Sfx.PlayMusic(Music.Tavern);
                        Fx.Banner(now.name.ToUpperInvariant(),
                            "sente-se, peça algo no balcão e aproveite a música", Gui.Accent, 2.2f);
                    }
                }
            }
            UpdateTavernFloors(pp);
            // The fire mote is rolled with a 25% chance per frame, so its rate follows the frame
            // rate.
            if (curTavern != null && Random.value < 0.25f)
            {
                using (NetSync.Local())
                Fx.Mote(curTavern.firePos + new Vector3(Random.Range(-0.3f, 0.3f), 0f, Random.Range(-0.6f, 0.6f)),
                    Vector3.up * 1.4f, Gui.Danger, Gui.Accent, 0.12f, 0.9f, -0.5f);
            }
        }
        private void SetSkyVisible(bool on)
        {
            // The active state is written only when it differs from the wanted one.
            if (skyRoot != null && skyRoot.gameObject.activeSelf != on) skyRoot.gameObject.SetActive(on);
        }
        private void LeaveTavern()
        {
            if (curTavern == null) return;
            if (curTavern.roof != null) curTavern.roof.SetActive(true);
            // The flag is read before curTavern is cleared, and curTavern is already null when
            // RefreshMusic runs.
            bool wasTavern = curTavern.tavern;
            curTavern = null;
            if (wasTavern) RefreshMusic();
        }
        private void UpdateComets()
        {
            var cam = Camera.main;
            var bg = Background.I;
            if (cam == null || bg == null) return;
            float dt = Time.deltaTime;
            var focus = cam.transform.position;
            // New comets spawn only when Night is above 0.6 and the player is neither in a dungeon
            // nor diving. Comets already in flight keep animating either way.
            if (bg.Night > 0.6f && !inDungeon && !diving)
            {
                cometTimer -= dt;
                if (cometTimer <= 0f)
                {
                    cometTimer = Random.Range(10f, 32f);
                    SpawnComet();
                }
            }
            foreach (var cm in comets)
            {
                if (cm.root == null || !cm.root.gameObject.activeSelf) continue;
                // t goes from 0 to 1 over dur seconds. Reaching 1 deactivates the comet, which
                // returns it to the pool.
                cm.t += dt / cm.dur;
                if (cm.t >= 1f)
                {
                    cm.root.gameObject.SetActive(false);
                    continue;
                }
                var head = Vector3.Slerp(cm.a, cm.b, cm.t);
                // Directions are scaled to 360 units from the camera, so comets sit on a sphere
                // that moves with the viewer.
                var world = focus + head * 360f;
                // hist shifts one slot per frame, keeping the last 30 head directions.
                for (int i = cm.hist.Length - 1; i > 0; i--) cm.hist[i] = cm.hist[i - 1];
                cm.hist[0] = head;
                // The fade is 0 at the start and end and 1 at t = 0.5.
                float fade = Mathf.Sin(cm.t * Mathf.PI);
                cm.head.transform.position = world;
                cm.head.transform.rotation = Quaternion.LookRotation(world - focus);
                cm.head.color = new Color(cm.c.r, cm.c.g, cm.c.b, fade);
                for (int i = 0; i < cm.tail.Length; i++)
                {
                    // Tail sprite i reads hist[(i + 1) * 2], capped at the last slot. With 14
                    // sprites this reads slots 2 through 28, so sprite 13 lags 28 frames behind
                    // the head.
                    var tp = focus + cm.hist[Mathf.Min(cm.hist.Length - 1, (i + 1) * 2)] * 360f;
                    var ts = cm.tail[i];
                    ts.transform.position = tp;
                    ts.transform.rotation = Quaternion.LookRotation(tp - focus);
                    float k = 1f - (float)i / cm.tail.Length;
                    // Tail sprites shrink and fade from the head outward. i = 0 gives k = 1 and
                    // scale 6, while i = 13 gives k = 1/14 and a scale of about 1.36.
                    ts.transform.localScale = Vector3.one * (5f * k + 1f);
                    ts.color = new Color(cm.c.r, cm.c.g, cm.c.b, fade * k * 0.7f);
                }
            }
        }
        private void SpawnComet()
        {
            var mat = PoolMat();
            if (mat == null) return;
            Comet cm = null;
            // The first inactive comet in the list is reused. A new one is built only when all are
            // active.
            foreach (var c0 in comets)
                if (c0.root != null && !c0.root.gameObject.activeSelf) { cm = c0; break; }
            if (cm == null)
            {
                cm = new Comet { tail = new SpriteRenderer[14], hist = new Vector3[30] };
                cm.root = new GameObject("Cometa").transform;
                cm.root.SetParent(root, false);
                SpriteRenderer Mk(string n, float sc)
                {
                    var gm = new GameObject(n);
                    gm.transform.SetParent(cm.root, false);
                    gm.transform.localScale = Vector3.one * sc;
                    var q = gm.AddComponent<SpriteRenderer>();
                    q.sprite = HaloSprite();
                    q.sharedMaterial = mat;
                    return q;
                }
                cm.head = Mk("Cabeca", 7f);
                for (int i = 0; i < 14; i++) cm.tail[i] = Mk("Cauda", 4f);
                comets.Add(cm);
            }
            float az = Random.Range(0f, 360f);
            float el = Random.Range(28f, 70f);
            // The end direction is 25 to 55 degrees of azimuth to either side and 10 to 25 degrees
            // lower, so each comet drifts sideways and downward.
            float az2 = az + Random.Range(25f, 55f) * (Random.value < 0.5f ? 1f : -1f);
            float el2 = el - Random.Range(10f, 25f);
            // The negated x angle tilts the forward vector upward, so el works as elevation above
            // the horizon.
            cm.a = Quaternion.Euler(-el, az, 0f) * Vector3.forward;
            cm.b = Quaternion.Euler(-el2, az2, 0f) * Vector3.forward;
            // Filling hist with the start direction collapses the tail onto the head, so a reused
            // comet does not draw its previous path.
            for (int i = 0; i < cm.hist.Length; i++) cm.hist[i] = cm.a;
            cm.t = 0f;
            cm.dur = Random.Range(2.2f, 4f);
            string[] cols = { "e0f4ff", "bff6ff", "ffe6b0", "d8c0ff", "c0ffe0" };
            cm.c = C(cols[Random.Range(0, cols.Length)]);
            cm.root.gameObject.SetActive(true);
        }
    }
}
