/*
 * Handles the player's ship: its per-character paint, its voxel parts, sailing, seats, hull damage
 * and the HUD. ShipLook and SetShipLook keep the chosen paint indices in PlayerPrefs, and the
 * builders SailCloth, MastFlag, Figurehead and Rope make the parts. SailCloth and MastFlag
 * register their strips in sailStrips and flagStrips, which AnimateCloth moves every frame as
 * UpdateBoat steers the hull over the waves. HurtShip lowers shipHull, a 0..1 fraction. At zero it
 * sets boatSinking, which UpdateShips plays out until it hides the ship, and then holds the hull
 * at zero until the type's rebuild cooldown ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Navios: pintura, peças de voxel, leme, assentos, casco e naufrágio.</summary>
    public partial class WorldMode
    {
        // Palettes: index 0 is the factory colour ("orig"), the rest are the shipyard's paints.
        static readonly string[] HullPal = { "", "3a2a22", "7a2a24", "2a3a5a", "e8e0d0", "2a2a2e", "3a5a3a" };
        /// <summary>
        /// Each names list runs parallel to its palette, index for index. An index of 0, or one
        /// outside the list, falls back to the part's own colour in PalC.
        /// </summary>
        static readonly string[] HullNames = { "Original", "Ébano", "Carmim", "Azul-marinho", "Marfim", "Breu", "Musgo" };
        static readonly string[] SailPal = { "", "f2d8a0", "b8322f", "2a2a2e", "3d6fb5", "6a3a8a", "2f8a5a" };
        static readonly string[] SailNames = { "Original", "Creme", "Vermelha", "Negra", "Azul", "Roxa", "Verde" };
        static readonly string[] TrimPal = { "", "d9b75a", "b8322f", "3d6fb5", "f2ece0", "2f8a5a", "6a3a8a", "1a1a1e" };
        static readonly string[] TrimNames = { "Original", "Ouro", "Vermelho", "Azul", "Branco", "Verde", "Roxo", "Preto" };
        static readonly string[] EmblemShipNames = { "Nenhum", "Caveira", "Estrela", "Âncora", "Coroa", "Onda" };
        static readonly string[] FigureNames = { "Nenhuma", "Sereia", "Dragão", "Leão", "Águia" };

        // 7x7 emblems sewn on the sails ('#' = stitch); index 0 is "none".
        static readonly string[][] ShipEmblems =
        {
            new[] { ".......", ".......", ".......", ".......", ".......", ".......", "......." },
            new[] { "..###..", ".#####.", "#.###.#", "#######", ".##.##.", "..###..", ".#.#.#." },
            new[] { "...#...", "...#...", "#######", ".#####.", "..###..", ".##.##.", "#.....#" },
            new[] { "..###..", "...#...", "#######", "...#...", "#..#..#", ".#.#.#.", "..###.." },
            new[] { "#..#..#", "##.#.##", "#######", "#######", ".#####.", ".......", "#######" },
            new[] { ".......", "..##...", ".#..#..", "#....#.", "......#", ".##....", "#..###." },
        };

        /// <summary>
        /// Kept as a fraction, so its meaning in hit points depends on the current type: 0.5 is 800
        /// on the galleon and 200 on the sailboat.
        /// </summary>
        private float shipHull = 1f;   // hull left, 0..1 of ShipMaxHull
        /// <summary>
        /// Filled by MastFlag and emptied of destroyed strips by AnimateCloth.
        /// </summary>
        private readonly List<Transform> flagStrips = new List<Transform>();

        /// <summary>
        /// Index into SeatLocal and shipSunkUntil: 0 is the sailboat and 1 the galleon.
        /// </summary>
        int CurShipType => IsGalleon ? 1 : 0;
        /// <summary>
        /// Hull damage is divided by this, so the same blow takes four times as much of a sailboat
        /// as of a galleon.
        /// </summary>
        float ShipMaxHull => IsGalleon ? 1600f : 400f;

        /// <summary>
        /// An index of 0 (whose entry is empty) or one outside the palette gives the orig colour
        /// instead.
        /// </summary>
        static Color PalC(string[] pal, int i, string orig) =>
            VoxelFactory.Hex(i > 0 && i < pal.Length ? pal[i] : orig);

        /// <summary>Seconds until the sunk ship of this type is rebuilt (0 = ready).</summary>
        float ShipCooldown(int type) => Mathf.Max(0f, shipSunkUntil[type] - Time.time);

        // Seat 0 is the helm; the others stand on the deck.
        static readonly Vector3[][] SeatLocal =
        {
            new[] { new Vector3(0f, 1.32f, -1f), new Vector3(0.9f, 1.33f, 1.4f), new Vector3(-0.9f, 1.33f, 1.4f), new Vector3(0f, 1.33f, 3.4f) },
            new[] { new Vector3(0f, 3.42f, -6.2f), new Vector3(2f, 2.11f, 0f), new Vector3(-2f, 2.11f, 0f), new Vector3(0f, 2.11f, 5.5f) },
        };

        /// <summary>World position of a seat on a ship of the given type, heading yaw.</summary>
        static Vector3 SeatWorld(Transform ship, int type, int seat, float yaw)
        {
            // Out-of-range types and seats are clamped, so a bad seat index lands on the last seat
            // instead of throwing.
            var row = SeatLocal[Mathf.Clamp(type, 0, 1)];
            // Only the yaw is applied, so seats ignore the hull's pitch and heel. For example,
            // galleon seat 0 at yaw 90 is 6.2 m to the -x side of the ship's centre and 3.42 m up.
            return ship.position + Quaternion.Euler(0f, yaw, 0f) * row[Mathf.Clamp(seat, 0, row.Length - 1)];
        }

        /// <summary>
        /// One key per ship type and character, so each character keeps its own paint. A null name
        /// uses an empty suffix.
        /// </summary>
        string ShipLookKey(int type) => "Obsanix.ShipLook" + type + "." + (Save.charName ?? "");

        /// <summary>The saved paint of a ship type: hull, sails, trim, flag, emblem, figurehead.</summary>
        int[] ShipLook(int type)
        {
            // Entries missing from the string, or that fail to parse, stay 0 (the original colour,
            // or none). Extra entries are ignored.
            var look = new int[ShipLookN];
            string[] parts = PlayerPrefs.GetString(ShipLookKey(type), "").Split(',');
            for (int i = 0; i < ShipLookN && i < parts.Length; i++) int.TryParse(parts[i], out look[i]);
            return look;
        }

        void SetShipLook(int type, int[] look)
        {
            // Stored as a comma-separated list and saved at once, in the format ShipLook reads
            // back.
            PlayerPrefs.SetString(ShipLookKey(type), string.Join(",", look));
            PlayerPrefs.Save();
        }

        // ---------------- peças de voxel ----------------

        /// <summary>A thin box stretched from a to b (local to parent).</summary>
        static void Rope(Transform parent, Vector3 a, Vector3 b, float thick, Color c)
        {
            Vector3 d = b - a;
            // The cube is centred on the midpoint, and its local z extent equals the distance from
            // a to b.
            var go = VoxelFactory.Cube(parent, (a + b) * 0.5f, new Vector3(thick, thick, d.magnitude), c, false, false, false, "rope");
            // Turns local z toward b. A zero-length rope keeps its default rotation, because
            // LookRotation needs a non-zero direction.
            if (d.sqrMagnitude > 1e-6f) go.transform.localRotation = Quaternion.LookRotation(d);
        }

        /// <summary>
        /// A sail of horizontal strips (w wide, h tall, depth thick) hung under the pivot, with the
        /// chosen emblem sewn on its back; the strips billow with the ship's speed.
        /// </summary>
        void SailCloth(Transform sail, float w, float h, float depth, Color col, int emblem, Color embCol, int strips)
        {
            var list = new List<Transform>();
            // Strips stack from the top of the sail down and centre on the pivot. For example, h =
            // 6 with 4 strips gives 1.5 m strips centred at 2.25, 0.75, -0.75 and -2.25.
            float sh = h / strips;
            for (int i = 0; i < strips; i++)
            {
                var st = VoxelFactory.Pivot(sail, new Vector3(0f, h / 2f - (i + 0.5f) * sh, 0f), "Strip");
                // Each strip is 2% taller than its slot to hide seams, and every other strip is 6%
                // darker.
                VoxelFactory.Cube(st, Vector3.zero, new Vector3(w, sh * 1.02f, depth), i % 2 == 0 ? col : Color.Lerp(col, Color.black, 0.06f), false, false, true, "v");
                list.Add(st);
            }
            if (emblem > 0 && emblem < ShipEmblems.Length)
            {
                string[] rows = ShipEmblems[emblem];
                // Each stitch cell is 9% of the sail's smaller side, so the 7×7 emblem covers 63%
                // of it, centred.
                float cell = Mathf.Min(w, h) * 0.09f;
                for (int r = 0; r < 7; r++) for (int c = 0; c < 7; c++)
                    {
                        if (rows[r][c] != '#') continue;
                        // Row 0 is the top row, with the middle row 3 at the sail's centre.
                        float y = (3 - r) * cell;
                        // Each stitch is parented to the strip that holds its height, so it moves
                        // with that strip when the sail billows. In the 6 m, four-strip sail, row
                        // 0 sits at y = 1.485; floor((3 - 1.485) / 1.5) = 1 picks the second
                        // strip, and the stitch goes 0.735 above that strip's centre.
                        int si = Mathf.Clamp(Mathf.FloorToInt((h / 2f - y) / sh), 0, strips - 1);
                        float sy = h / 2f - (si + 0.5f) * sh;
                        // Placed just behind the cloth's back face, 0.02 m clear of it.
                        VoxelFactory.Cube(list[si], new Vector3((c - 3) * cell, y - sy, -(depth / 2f + 0.02f)), new Vector3(cell, cell, 0.03f), embCol, false, false, false, "v");
                    }
            }
            // Registers the strips for AnimateCloth, replacing any list already held for the same
            // pivot.
            sailStrips[sail] = list;
        }

        /// <summary>A flag of four strips flying aft from pos; the third strip is lighter.</summary>
        void MastFlag(Transform parent, Vector3 pos, float w, float h, Color c, Color light)
        {
            var fl = VoxelFactory.Pivot(parent, pos, "Flag");
            // The four strips share the flag's width, laid out aft along -z.
            float sw = w / 4f;
            for (int i = 0; i < 4; i++)
            {
                // Each strip pivots at its own leading edge. The cube is offset half a strip aft,
                // so it swings from that hinge when AnimateCloth turns it.
                var st = VoxelFactory.Pivot(fl, new Vector3(0f, 0f, -i * sw), "FlagStrip");
                VoxelFactory.Cube(st, new Vector3(0f, 0f, -sw / 2f), new Vector3(0.05f, h, sw * 1.02f), i == 2 ? light : c, false, false, false, "v");
                flagStrips.Add(st);
            }
        }

        /// <summary>The galleon's figurehead under the bowsprit (kind 0 = none).</summary>
        void Figurehead(Transform ship, int kind, Color gold, Color hull)
        {
            // Kind 0 or below adds nothing. Kind 4, and any kind above 3, falls through to the
            // eagle branch.
            if (kind <= 0) return;
            // Placed at z = 10.9 and tipped 25° about x, matching a galleon-length hull.
            var f = VoxelFactory.Pivot(ship, new Vector3(0f, 2.3f, 10.9f), "Figurehead");
            f.localRotation = Quaternion.Euler(-25f, 0f, 0f);
            VoxelFactory.Cube(f, Vector3.zero, new Vector3(0.7f, 0.5f, 0.8f), hull, false, false, true, "v"); // base
            if (kind == 1)
            {   // sereia: corpo, cabelo e cauda
                VoxelFactory.Cube(f, new Vector3(0f, 0.6f, 0.3f), new Vector3(0.45f, 0.8f, 0.35f), VoxelFactory.Hex("e0b090"), false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 1.15f, 0.3f), new Vector3(0.4f, 0.4f, 0.4f), VoxelFactory.Hex("b8322f"), false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.1f, -0.4f), new Vector3(0.35f, 0.3f, 0.9f), VoxelFactory.Hex("2f8a7a"), false, false, true, "v");
            }
            else if (kind == 2)
            {   // dragão: cabeça, mandíbula, chifres e olhos
                var red = VoxelFactory.Hex("a8322f");
                VoxelFactory.Cube(f, new Vector3(0f, 0.55f, 0.45f), new Vector3(0.55f, 0.5f, 0.9f), red, false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.3f, 0.6f), new Vector3(0.45f, 0.15f, 0.8f), Color.Lerp(red, Color.black, 0.3f), false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0.2f, 0.9f, 0.1f), new Vector3(0.1f, 0.4f, 0.1f), gold, false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(-0.2f, 0.9f, 0.1f), new Vector3(0.1f, 0.4f, 0.1f), gold, false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.65f, 0.7f), new Vector3(0.58f, 0.08f, 0.08f), VoxelFactory.Hex("ffd34d"), true, false, false, "v");
            }
            else if (kind == 3)
            {   // leão dourado de juba escura
                VoxelFactory.Cube(f, new Vector3(0f, 0.6f, 0.3f), new Vector3(0.9f, 0.9f, 0.4f), Color.Lerp(gold, Color.black, 0.35f), false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.6f, 0.5f), new Vector3(0.55f, 0.55f, 0.5f), gold, false, false, true, "v");
            }
            else
            {   // águia: cabeça branca, bico e asas
                VoxelFactory.Cube(f, new Vector3(0f, 0.6f, 0.35f), new Vector3(0.45f, 0.45f, 0.5f), Color.white, false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.55f, 0.7f), new Vector3(0.15f, 0.15f, 0.3f), VoxelFactory.Hex("ffb23a"), false, false, true, "v");
                VoxelFactory.Cube(f, new Vector3(0f, 0.35f, 0f), new Vector3(1.8f, 0.12f, 0.5f), gold, false, false, true, "v");
            }
        }

        // ---------------- leme e convés ----------------

        /// <summary>Far from any land: the captain lets go of the wheel and stands on the deck.</summary>
        void LeaveHelmToDeck()
        {
            if (!onBoat || boat == null || player == null) return;
            // Clearing mySeat makes the next boarding start at the helm, and setting speed to 0
            // lets UpdateBoat's coasting branch hold the ship still.
            onBoat = false; boatSpeed = 0f; mySeat = 0;
            player.frozen = false;
            // Teleported 0.1 m above deck seat 1, so the player lands on the deck rather than
            // inside it.
            player.Teleport(SeatWorld(boat, CurShipType, 1, boatYaw) + Vector3.up * 0.1f);
            if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = 18f; }
            Fx.Text("Sem terra por perto: você soltou o leme", player.transform.position + Vector3.up * 2.6f, VoxelFactory.Hex("63b0ff"), 0.9f, 1.8f);
        }

        /// <summary>True when pos stands inside the hull of the ship, above its keel.</summary>
        bool OnSomeDeck(Vector3 pos)
        {
            if (boat == null || !boat.gameObject.activeSelf) return false;
            // The test runs in the ship's local frame, so it follows the hull's yaw and tilt.
            Vector3 l = boat.InverseTransformPoint(pos);
            // A box slightly larger than the hull (0.3 m wider, 0.6 m longer), from the hull
            // origin up to 6 m. A ship that is hidden after sinking counts as no deck at all.
            return Mathf.Abs(l.x) <= shipHalfW + 0.3f && Mathf.Abs(l.z) <= shipHalfLen + 0.6f && l.y > 0f && l.y < 6f;
        }

        /// <summary>
        /// Sailing: W/S set the speed, A/D turn (faster with more way on), Q/E fire the galleon's
        /// batteries. The hull stops at land, rides the waves and heels in the turns.
        /// </summary>
        void UpdateBoat(float dt)
        {
            if (boat == null || gen == null) return;
            // The cannon reload keeps counting down even while the ship is hidden or sinking.
            cannonCd -= dt;
            if (!boat.gameObject.activeSelf || boatSinking) return;
            if (boatInteract != null) boatInteract.pos = boat.position;
            // Only the helm seat steers. Passengers and a dead player leave the ship to coast.
            bool helm = onBoat && mySeat == 0 && player != null && !dead;
            float steer = 0f;
            if (helm && !InputLocked)
            {
                Vector2 wd = InputUtil.WASD();
                steer = wd.x;
                // Forward throttle reaches boatMax at 35% of boatMax per second, about 2.9 s from
                // rest. Reverse tops out at a quarter of boatMax.
                if (wd.y > 0.1f) boatSpeed = Mathf.MoveTowards(boatSpeed, boatMax, boatMax * 0.35f * dt);
                else if (wd.y < -0.1f) boatSpeed = Mathf.MoveTowards(boatSpeed, -boatMax * 0.25f, boatMax * 0.6f * dt);
                else boatSpeed = Mathf.MoveTowards(boatSpeed, 0f, boatMax * 0.05f * dt);
                // The batteries fire only from the galleon's helm, with Q for side -1 and E for
                // side 1.
                if (IsGalleon)
                {
                    if (InputUtil.KeyDown(KeyCode.Q)) FireCannons(-1);
                    if (InputUtil.KeyDown(KeyCode.E)) FireCannons(1);
                }
            }
            else boatSpeed = Mathf.MoveTowards(boatSpeed, 0f, boatMax * 0.4f * dt);
            // Turning needs way on; in reverse the rudder works the other way round.
            float way = Mathf.Clamp01(0.3f + Mathf.Abs(boatSpeed) / boatMax);
            // The turn rate is scaled by way: 0.3 plus the speed fraction, capped at 1. At rest
            // the ship turns at 30%, at half speed 80%, and from 70% speed upward at full rate.
            boatYaw += steer * shipTurn * way * (boatSpeed < 0f ? -1f : 1f) * dt;
            Vector3 fwd = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
            Vector3 p = boat.position;
            if (Mathf.Abs(boatSpeed) > 0.01f)
            {
                Vector3 next = p + fwd * boatSpeed * dt;
                // Looks ahead of the bow in the direction of travel, so reversing checks the stern
                // side instead.
                Vector3 bow = next + fwd * Mathf.Sign(boatSpeed) * (shipHalfLen + 0.8f);
                // The ship moves only if both the new centre and the probe past the bow are water.
                // Otherwise it stays where it was this frame.
                if (gen.IsWater(bow.x, bow.z) && gen.IsWater(next.x, next.z)) p = next;
                else
                {   // encalhou: tranco e volta um pouco
                    // Splash, creak and shake happen only above 30% speed, so nudging the shore is
                    // quiet.
                    if (Mathf.Abs(boatSpeed) > boatMax * 0.3f)
                    {
                        WaterSplash(bow, 0.8f, true);
                        Sfx.Play(Snd.Creak, 0.8f, 0.8f, 0.06f);
                        if (helm) Fx.Shake(0.3f, 0.2f);
                    }
                    // The ship bounces back at a fifth of its speed, in the opposite direction,
                    // which pulls it off the shore.
                    boatSpeed = -boatSpeed * 0.2f;
                }
            }
            float t = Time.time;
            Vector3 bowP = p + fwd * shipHalfLen, sternP = p - fwd * shipHalfLen;
            // Pitch comes from the wave height difference between stern and bow over the ship's
            // length, exaggerated four times.
            float pitch = Mathf.Atan2(WaveH(sternP.x, sternP.z, t) - WaveH(bowP.x, bowP.z, t), shipHalfLen * 2f) * Mathf.Rad2Deg * 4f;
            float accel = (boatSpeed - lastBoatSpeed) / Mathf.Max(dt, 1e-4f);
            lastBoatSpeed = boatSpeed;
            // Accelerating tips the bow up and braking tips it down, by at most 3°, smoothed over
            // roughly a third of a second.
            boatAccelPitch = Mathf.Lerp(boatAccelPitch, Mathf.Clamp(-accel * 0.15f, -3f, 3f), dt * 3f);
            // The ship heels away from the turn by up to 7° at full speed and full rudder.
            boatHeel = Mathf.Lerp(boatHeel, -steer * (Mathf.Abs(boatSpeed) / boatMax) * 7f, dt * 2f);
            // The hull rides shipSink below the waterline, lifted by the local wave.
            p.y = WorldGen.WaterLevel - shipSink + WaveH(p.x, p.z, t);
            boat.position = p;
            boat.rotation = Quaternion.Euler(pitch + boatAccelPitch, boatYaw, boatHeel + Mathf.Sin(t * 0.9f) * 1.2f);
            // The wheel turns with the smoothed heel, 25° of wheel for each degree of heel.
            if (boatWheel != null) boatWheel.localRotation = Quaternion.Euler(0f, 0f, -boatHeel * 25f);
            // The sails fill with the speed fraction, whichever direction the ship is going.
            AnimateCloth(t, Mathf.Abs(boatSpeed) / boatMax);
            // espuma na proa
            wakeTimer -= dt;
            // At more than 30% speed, a bow splash is spawned every 0.3 s.
            if (Mathf.Abs(boatSpeed) > boatMax * 0.3f && wakeTimer <= 0f)
            {
                wakeTimer = 0.3f;
                WaterSplash(bowP, 0.35f, false);
            }
            if (onBoat)
            {
                // The saved ship position is updated only while someone is aboard.
                Save.boatX = p.x; Save.boatZ = p.z; Save.boatYaw = boatYaw;
                if (player != null) player.facing = fwd;
            }
        }

        /// <summary>Sails fill with the wind of the ship's way; flags flutter.</summary>
        void AnimateCloth(float t, float fill)
        {
            List<Transform> gone = null;
            foreach (var kv in sailStrips)
            {
                // Destroyed sails are collected and removed after the loop, because a dictionary
                // can't be changed while it is being enumerated.
                if (kv.Key == null) { (gone ??= new List<Transform>()).Add(kv.Key); continue; }
                var l = kv.Value;
                for (int i = 0; i < l.Count; i++)
                {
                    if (l[i] == null) continue;
                    var lp = l[i].localPosition;
                    // The middle strips push out most, giving the sail a belly. For four strips
                    // the factor is 0.38, 0.92, 0.92, 0.38 of an amplitude that grows from 0.1 m
                    // at rest to 0.6 m at full speed, plus a 0.03 m ripple.
                    lp.z = Mathf.Sin((i + 0.5f) / l.Count * Mathf.PI) * (0.1f + fill * 0.5f) + Mathf.Sin(t * 2f + i) * 0.03f;
                    l[i].localPosition = lp;
                }
            }
            if (gone != null) foreach (var k in gone) sailStrips.Remove(k);
            flagStrips.RemoveAll(s => s == null);
            for (int i = 0; i < flagStrips.Count; i++)
                flagStrips[i].localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 7f + i * 1.3f) * (12f + fill * 10f), 0f);
        }

        /// <summary>
        /// The people on board: PgUp/PgDn move between the helm (seat 1 on screen) and the deck
        /// seats, and whoever is aboard rides along at their seat.
        /// </summary>
        void UpdateCrew(float dt)
        {
            if (!onBoat || boat == null || player == null) return;
            if (!InputLocked)
            {
                int before = mySeat;
                // Seats wrap in both directions, and adding ShipSlots - 1 keeps the modulo from
                // going negative.
                if (InputUtil.KeyDown(KeyCode.PageUp)) mySeat = (mySeat + 1) % ShipSlots;
                if (InputUtil.KeyDown(KeyCode.PageDown)) mySeat = (mySeat + ShipSlots - 1) % ShipSlots;
                if (mySeat != before)
                    Fx.Text(mySeat == 0 ? "No leme" : "Assento " + (mySeat + 1), player.transform.position + Vector3.up * 2.6f, VoxelFactory.Hex("63b0ff"), 0.8f, 1.2f);
            }
            // The player is pinned to the seat each frame while aboard.
            player.transform.position = SeatWorld(boat, CurShipType, mySeat, boatYaw);
        }

        /// <summary>Hull damage from the sea: past zero the ship goes down and must be rebuilt.</summary>
        void HurtShip(float dmg)
        {
            if (boat == null || boatSinking || !boat.gameObject.activeSelf) return;
            // The damage becomes a fraction of the current type's maximum. For example, a 160 hit
            // takes 0.1 of a galleon hull or 0.4 of a sailboat's.
            shipHull = Mathf.Max(0f, shipHull - dmg / ShipMaxHull);
            // Stamps the time of the hit, which holds off repairs in UpdateShips for 10 s, and
            // keeps the hull bar on screen for 6 s.
            shipLastHurt = Time.time; shipBarUntil = Time.time + 6f;
            Sfx.Play(Snd.Creak, 0.9f, 0.7f, 0.06f);
            if (onBoat) Fx.Shake(0.35f, 0.25f);
            if (shipHull > 0f) return;
            // naufrágio: o navio afunda e o jogador cai na água
            boatSinking = true;
            int type = CurShipType;
            // The rebuild waits 180 s for the galleon and 90 s for the sailboat, tracked
            // separately for each type.
            shipSunkUntil[type] = Time.time + (type == 1 ? 180f : 90f);
            shipWarn = "O " + ShipName + " afundou! Reconstrução em " + Mathf.CeilToInt(ShipCooldown(type)) + " s";
            shipWarnUntil = Time.time + 6f;
            Fx.Banner("NAUFRÁGIO!", shipWarn, VoxelFactory.Hex("ff6a5a"), 3f);
            Sfx.Play(Snd.Splash, 1f, 0.6f, 0f);
            if (onBoat && player != null)
            {
                onBoat = false; boatSpeed = 0f; mySeat = 0; player.frozen = false;
                // The player is dropped into the water to the side of the ship, 2 m past its
                // half-width.
                player.Teleport(boat.position + boat.right * (shipHalfW + 2f) + Vector3.up);
                if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = 18f; }
            }
            Dock home = gen.docks[0];
            // The saved ship position moves to the first dock's berth, so the rebuilt ship is
            // placed there.
            Save.boatX = home.boat.x; Save.boatZ = home.boat.z; Save.boatYaw = home.yaw;
            WorldSave.Save();
        }

        /// <summary>Sinking, rebuilding and the slow mending of the hull.</summary>
        void UpdateShips(float dt)
        {
            if (boat == null) return;
            if (boatSinking)
            {
                var p = boat.position;
                // The ship sinks at 2 m/s while rolling, until it is SinkDepth below its usual
                // draught. Then it is hidden and sinking ends.
                p.y -= dt * 2f;
                boat.position = p;
                boat.rotation *= Quaternion.Euler(dt * 6f, 0f, dt * 9f);
                if (p.y < WorldGen.WaterLevel - shipSink - SinkDepth)
                {
                    boatSinking = false;
                    boat.gameObject.SetActive(false);
                }
                return;
            }
            // rebuilt at the shipyard once the cooldown has run out
            if (shipHull <= 0f && ShipCooldown(CurShipType) <= 0f) shipHull = 1f;
            // unhurt for 10 s, the crew patches the hull
            if (shipHull > 0f && shipHull < 1f && Time.time - shipLastHurt > 10f)
                shipHull = Mathf.Min(1f, shipHull + dt * 0.01f);
            // The trailing bar drains toward the hull at 25% per second after damage, but jumps
            // straight up when the hull heals.
            shipChip = shipChip > shipHull ? Mathf.MoveTowards(shipChip, shipHull, dt * 0.25f) : shipHull;
        }

        // ---------------- HUD ----------------

        static readonly string[] Heading = { "N", "NE", "L", "SE", "S", "SO", "O", "NO" };

        void DrawBoatHud()
        {
            Rect r = new Rect(Gui.W / 2f - 220, Gui.H - 118, 440, 76);
            Gui.RoundRect(r, new Color(0.04f, 0.07f, 0.12f, 0.82f), 12);
            // Yaw 0 faces +z (N) and yaw 90 faces +x (L). Rounding wraps near north: yaw 350 gives
            // 7.78, which rounds to 8, and 8 % 8 gives N.
            int dir = Mathf.RoundToInt(Mathf.Repeat(boatYaw, 360f) / 45f) % 8;
            Gui.Text(new Rect(r.x + 16, r.y + 8, 220, 24), (IsGalleon ? "GALEÃO" : "VELEIRO") + "  •  rumo " + Heading[dir], 16, Color.white);
            // Knots are shown as 0.6 of the speed value, and "(ré)" is added when reversing.
            Gui.Text(new Rect(r.xMax - 150, r.y + 8, 134, 24), Mathf.RoundToInt(Mathf.Abs(boatSpeed) * 0.6f) + " nós" + (boatSpeed < -0.1f ? " (ré)" : ""), 16, Color.white, TextAnchor.UpperRight);
            Gui.Bar(new Rect(r.x + 16, r.y + 38, r.width - 32, 10), Mathf.Clamp01(Mathf.Abs(boatSpeed) / boatMax), VoxelFactory.Hex("63b0ff"), new Color(1, 1, 1, 0.12f));
            if (IsGalleon)
                Gui.Text(new Rect(r.x + 16, r.y + 52, r.width - 32, 20), cannonCd > 0f ? "Canhões recarregando..." : "Canhões prontos  (Q / E)", 13,
                    cannonCd > 0f ? new Color(1, 1, 1, 0.5f) : VoxelFactory.Hex("ffd37a"));
        }

        void DrawShipHpHud()
        {
            // The bar is hidden when the hull is full and both the hit timer and the warning timer
            // have run out.
            if (shipHull >= 1f && Time.time > shipBarUntil && Time.time > shipWarnUntil) return;
            Rect r = new Rect(Gui.W / 2f - 220, Gui.H - 150, 440, 26);
            Gui.Text(new Rect(r.x, r.y - 2, 80, 20), "Casco", 14, Color.white);
            Rect bar = new Rect(r.x + 70, r.y + 4, r.width - 70, 12);
            // The lighter chip bar is drawn first, so the hull bar covers it and only the recent
            // loss shows.
            Gui.Bar(bar, shipChip, new Color(1f, 0.85f, 0.5f, 0.8f), new Color(1, 1, 1, 0.12f));
            // The hull bar turns red at 30% hull or less.
            Gui.Bar(bar, shipHull, shipHull > 0.3f ? VoxelFactory.Hex("e8b84a") : VoxelFactory.Hex("ff5a4a"), new Color(0, 0, 0, 0f));
            if (Time.time < shipWarnUntil && !string.IsNullOrEmpty(shipWarn))
                Gui.Text(new Rect(r.x, r.y - 30, r.width, 24), shipWarn, 16, VoxelFactory.Hex("ff8a7a"), TextAnchor.MiddleCenter, 1);
        }
    }
}
