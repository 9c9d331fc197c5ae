/*
 * Keeps the sea around the player on the ground realm: a wave sheet that follows them, sea life
 * and floating finds, and swimming and diving with limited air. UpdateOcean moves the waves every
 * frame and, once a second, tops up or releases creatures and finds. UpdateDive turns Space into
 * the player's swim and dive state, builds the dive root and light when a dive starts, and removes
 * them through ClearDive when it ends. DrawDiveOverlay reads the same diveEnterT to show the air
 * left. WaveH drives both the sheet and WaterSplash, so spray sits on the drawn surface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>O mar: ondas, respingos, a vida ao redor do jogador e o mergulho.</summary>
    public partial class WorldMode
    {
        /// <summary>
        /// Abyss monsters raised during the current dive; UpdateDive prunes the dead and spawns
        /// only while fewer than three remain, and ClearDive takes each out of fighters before
        /// destroying it.
        /// </summary>
        private readonly List<Fighter> diveMobs = new List<Fighter>();

        /// <summary>Height of the waves above the water line at (x, z), time t; within ±0.32.</summary>
        public static float WaveH(float x, float z, float t) =>
            0.16f * Mathf.Sin(x * 0.11f + t * 1.3f)
            + 0.11f * Mathf.Sin(z * 0.15f - t * 1.1f)
            + 0.05f * Mathf.Sin((x + z) * 0.31f + t * 2.3f);

        /// <summary>Spray on the water surface over p; size 0..1 or so.</summary>
        void WaterSplash(Vector3 p, float size, bool sound)
        {
            var s = new Vector3(p.x, WorldGen.WaterLevel + WaveH(p.x, p.z, Time.time), p.z);
            // Size scales the burst: size 0 gives 8 motes at speed 3, size 1 gives 28 motes at
            // speed 8.
            Fx.Burst(s, VoxelFactory.Hex("e8f6ff"), Mathf.RoundToInt(8 + size * 20), 3f + size * 5f, 0.08f + size * 0.08f, 0.6f, 9f, 0.5f);
            // Volume runs from 0.4 to 0.8 and pitch falls from 1.2 to 0.9 as size goes from 0 to
            // 1.
            if (sound) Sfx.Play(Snd.Splash, Mathf.Clamp01(0.4f + size * 0.4f), 1.2f - Mathf.Clamp01(size) * 0.3f, 0.06f);
        }

        /// <summary>Open sea within ~50 m of pp (or aboard), on the ground realm's surface.</summary>
        bool NearSea(Vector3 pp)
        {
            if (gen == null || inSky || inDungeon) return false;
            if (onBoat || gen.IsDeep(pp.x, pp.z)) return true;
            // Samples 8 directions 45° apart at 25 and 50 units, 16 points besides the centre, so
            // a deep patch lying between samples is missed.
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                for (float r = 25f; r <= 50f; r += 25f)
                    if (gen.IsDeep(pp.x + Mathf.Cos(a) * r, pp.z + Mathf.Sin(a) * r)) return true;
            }
            return false;
        }

        void ClearWater()
        {
            if (waveObj != null) Destroy(waveObj);
            foreach (var w in wakes.Values) if (w.go != null) Destroy(w.go);
            wakes.Clear();
            ripples.Clear();
            waveVerts = null;
            // NaN never equals a snapped centre, so the next UpdateWaves treats the sheet as moved
            // and repaints every cell.
            waveWetX = waveWetZ = float.NaN;
        }

        void ClearSurfaceLife()
        {
            foreach (var fb in treasures) RemoveTreasure(fb);
            foreach (var s in sea) if (s.t != null) Destroy(s.t.gameObject);
            foreach (var s in surf) if (s.t != null) Destroy(s.t.gameObject);
            surf.Clear();
            // Each sea boss leaves fighters before its object is destroyed, so the fighter list
            // holds no destroyed boss.
            foreach (var sb in seaBosses)
                if (sb.f != null) { fighters.Remove(sb.f); Destroy(sb.f.gameObject); }
            seaBosses.Clear();
            seaEvts.Clear();
            if (seaSummonIt != null) { interactables.Remove(seaSummonIt); seaSummonIt = null; }
            if (seaRoot != null) Destroy(seaRoot.gameObject);
        }

        void ClearDive()
        {
            foreach (var f in diveMobs)
                if (f != null) { fighters.Remove(f); Destroy(f.gameObject); }
            diveMobs.Clear();
            if (diveLight != null) Destroy(diveLight.gameObject);
            if (diveRoot != null) Destroy(diveRoot.gameObject);
            diveLight = null; diveRoot = null;
            // Resetting diving lets the next UpdateDive start a fresh dive with new timers.
            diving = false;
        }

        /// <summary>
        /// The sea around the player: the wave sheet follows them, and once a second the sea life
        /// and the floating finds are topped up or let go; both move every frame.
        /// </summary>
        void UpdateOcean(Vector3 pp)
        {
            if (gen == null || inSky || inDungeon)
            {
                // The sheet is only hidden here; UpdateWaves shows it again once the player is
                // back on the surface.
                if (waveObj != null && waveObj.activeSelf) waveObj.SetActive(false);
                return;
            }
            if (seaRoot == null) { seaRoot = new GameObject("Sea").transform; seaRoot.SetParent(root, false); }
            float t = Time.time;
            UpdateWaves(pp, t);
            // Counts down to 0 and resets to 1, so the heavier spawn and cleanup passes run about
            // once a second.
            seaCheck -= Time.deltaTime;
            if (seaCheck <= 0f)
            {
                seaCheck = 1f;
                ManageSeaLife(pp);
                ManageTreasures(pp);
            }
            UpdateSeaLife(t);
            UpdateTreasures(t);
        }

        /// <summary>A WaveN x WaveN grid of WaveCell squares centred on the player, lifted by WaveH.</summary>
        void UpdateWaves(Vector3 pp, float t)
        {
            // A WaveN-cell side needs WaveN + 1 vertices, stored row by row at index z * n + x.
            int n = WaveN + 1;
            if (waveObj == null)
            {
                waveObj = new GameObject("Waves");
                waveObj.transform.SetParent(root, false);
                waveMesh = new Mesh { name = "Waves" };
                waveVerts = new Vector3[n * n];
                waveCols = new Color32[n * n];
                waveWet = new byte[n * n];
                var tri = new int[WaveN * WaveN * 6];
                int k = 0;
                for (int z = 0; z < WaveN; z++)
                    for (int x = 0; x < WaveN; x++)
                    {
                        int i = z * n + x;
                        // Two triangles per cell: cell (0,0) uses vertices 0, n, 1 and 1, n, n +
                        // 1.
                        tri[k++] = i; tri[k++] = i + n; tri[k++] = i + 1;
                        tri[k++] = i + 1; tri[k++] = i + n; tri[k++] = i + n + 1;
                    }
                waveMesh.vertices = waveVerts;
                waveMesh.triangles = tri;
                waveMat = new Material(Shader.Find("Standard")) { color = VoxelFactory.Hex("3a8ad0") };
                waveObj.AddComponent<MeshFilter>().sharedMesh = waveMesh;
                waveObj.AddComponent<MeshRenderer>().sharedMaterial = waveMat;
                waveWetX = waveWetZ = float.NaN;
            }
            if (!waveObj.activeSelf) waveObj.SetActive(true);
            float half = WaveN * WaveCell / 2f;
            // Re-centre (and repaint by depth) only after the player crossed a few cells.
            float cx = Mathf.Round(pp.x / (WaveCell * 4f)) * WaveCell * 4f, cz = Mathf.Round(pp.z / (WaveCell * 4f)) * WaveCell * 4f;
            bool moved = cx != waveWetX || cz != waveWetZ;
            if (moved) { waveWetX = cx; waveWetZ = cz; }
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    int i = z * n + x;
                    float wx = cx - half + x * WaveCell, wz = cz - half + z * WaveCell;
                    if (moved)
                    {
                        bool deep = gen.IsDeep(wx, wz);
                        // Marks 2 for deep water, 1 for shallow water and 0 for dry land; only 0
                        // changes the height below.
                        waveWet[i] = (byte)(deep ? 2 : gen.IsWater(wx, wz) ? 1 : 0);
                        waveCols[i] = deep ? new Color32(40, 110, 190, 230) : new Color32(90, 180, 220, 200);
                    }
                    // dry cells sink under the land so the sheet only shows over water
                    float y = waveWet[i] == 0 ? WorldGen.WaterLevel - 0.6f : WorldGen.WaterLevel + WaveH(wx, wz, t);
                    waveVerts[i] = new Vector3(wx, y, wz);
                }
            waveMesh.vertices = waveVerts;
            // Colours change only on a repaint, so they are uploaded only then, while vertices are
            // uploaded every frame.
            if (moved) waveMesh.colors32 = waveCols;
            // The vertices move each frame, so the bounds are rebuilt to keep culling correct.
            waveMesh.RecalculateBounds();
        }

        /// <summary>Lets far creatures go and brings dolphins, whales and gulls near open sea.</summary>
        void ManageSeaLife(Vector3 pp)
        {
            // Walks backwards so RemoveAt never skips an entry; creatures more than 170 units away
            // on the flat, or already destroyed, are let go.
            for (int i = sea.Count - 1; i >= 0; i--)
            {
                var s = sea[i];
                if (s.t != null && Combat.Flat(s.center - pp).magnitude < 170f) continue;
                if (s.t != null) Destroy(s.t.gameObject);
                sea.RemoveAt(i);
            }
            // At most six creatures, and only near open sea.
            if (sea.Count >= 6 || !NearSea(pp)) return;
            float a = (float)rng.NextDouble() * Mathf.PI * 2f;
            float dist = 40f + (float)rng.NextDouble() * 80f;
            var p = new Vector3(pp.x + Mathf.Cos(a) * dist, WorldGen.WaterLevel, pp.z + Mathf.Sin(a) * dist);
            // A point on a ring 40 to 120 units out; if it is not deep, nothing spawns until the
            // next once-a-second pass.
            if (!gen.IsDeep(p.x, p.z)) return;
            bool whale = false;
            foreach (var s in sea) if (s.kind == 2) whale = true;
            double r = rng.NextDouble();
            // With no kind 2 present: 20% kind 2, 40% kind 1, 40% kind 3. With one present: 60%
            // kind 1, 40% kind 3, so kind 2 stays single.
            SpawnSwimmer(p, r < 0.2 && !whale ? 2 : r < 0.6 ? 1 : 3);
        }

        /// <summary>
        /// Diving follows the player's own dive: air lasts AirSeconds and then drowning hurts;
        /// in the deep, creatures of the abyss come to meet the diver.
        /// </summary>
        void UpdateDive(Vector3 pp)
        {
            // Swimming where the water is deeper than the body; Space dives, letting go floats up.
            if (player != null && gen != null && !inSky && !inDungeon)
            {
                // The swim line lies 1.1 below the water level; swimming needs ground at least 0.1
                // below it and the player no more than 0.3 above it.
                float swimTop = WorldGen.WaterLevel - 1.1f;
                bool water = !onBoat && !OnSomeDeck(pp) && gen.IsWater(pp.x, pp.z)
                    && gen.Ground(pp.x, pp.z) < swimTop - 0.1f && pp.y <= swimTop + 0.3f;
                bool hold = water && !InputLocked && InputUtil.KeyHeld(KeyCode.Space);
                player.swimming = water;
                // Holding Space ramps dive input from 0 to 1 over half a second; letting go drops
                // it to 0 at once.
                player.diveInput = hold ? Mathf.MoveTowards(player.diveInput, 1f, Time.deltaTime * 2f) : 0f;
                // Releasing Space does not end the dive at once; the player counts as diving while
                // more than 0.2 below the swim line.
                player.diving = water && (hold || pp.y < swimTop - 0.2f);
                // Without Space the player rises 3 units a second and stops at the swim line.
                if (water && !hold && pp.y < swimTop)
                    player.transform.position = new Vector3(pp.x, Mathf.Min(swimTop, pp.y + 3f * Time.deltaTime), pp.z);
            }
            bool want = player != null && player.IsAlive && player.diving && !onBoat && !inSky && !inDungeon;
            if (want && !diving)
            {
                diving = true;
                // diveSpawnT of 5 gives the first abyss spawn check 5 s into the dive; later
                // checks come every 12 s.
                diveEnterT = Time.time; airHurtT = 0f; diveSpawnT = 5f; diveBubbleT = 0f;
                diveRoot = new GameObject("Dive").transform; diveRoot.SetParent(root, false);
                diveLight = new GameObject("DiveLight").AddComponent<Light>();
                diveLight.transform.SetParent(diveRoot, false);
                diveLight.type = LightType.Point; diveLight.color = VoxelFactory.Hex("8af0ff"); diveLight.range = 14f; diveLight.intensity = 0.9f;
                WaterSplash(pp, 0.7f, true);
            }
            else if (!want && diving)
            {
                ClearDive();
                if (player != null && player.IsAlive) { WaterSplash(pp, 0.5f, true); Fx.Text("Ar!", pp + Vector3.up * 2.4f, VoxelFactory.Hex("bff6ff"), 0.9f, 1f); }
            }
            if (!diving) return;
            float dt = Time.deltaTime;
            diveLight.transform.position = pp + Vector3.up * 3f;
            diveBubbleT -= dt;
            if (diveBubbleT <= 0f)
            {
                diveBubbleT = 0.45f;
                Fx.Mote(pp + Vector3.up * 1.6f, Vector3.up * 2f + Random.insideUnitSphere * 0.3f, Color.white, VoxelFactory.Hex("bff6ff"), 0.08f, 1.2f, 0f);
            }
            // Once AirSeconds have passed, airHurtT starts at 0, so the first hit lands at once,
            // then one every second for 6% of max HP.
            if (AirSeconds - (Time.time - diveEnterT) <= 0f)
            {
                airHurtT -= dt;
                if (airHurtT <= 0f)
                {
                    airHurtT = 1f;
                    player.TakeHit(Combat.Hit(player.maxHp * 0.06f, 0f, VoxelFactory.Hex("63e6ff")));
                    Fx.Text("Sem ar!", pp + Vector3.up * 2.4f, VoxelFactory.Hex("ff8a7a"), 0.9f, 0.8f);
                }
            }
            diveMobs.RemoveAll(f => f == null || !f.IsAlive);
            diveSpawnT -= dt;
            if (diveSpawnT <= 0f && gen.IsDeep(pp.x, pp.z) && MonsterDefs.Abyss.Count > 0)
            {
                // The timer resets before the cap check, so a full roster still waits another 12 s
                // before the next try.
                diveSpawnT = 12f;
                if (diveMobs.Count >= 3) return;
                var def = MonsterDefs.Abyss[rng.Next(MonsterDefs.Abyss.Count)];
                float a = (float)rng.NextDouble() * Mathf.PI * 2f, r = 14f + (float)rng.NextDouble() * 8f;
                var p = pp + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                // The level upper bound is exclusive in Next, hence lvMax + 1, so lvMax can be
                // rolled.
                diveMobs.Add(SpawnMonster(def, rng.Next(def.lvMin, def.lvMax + 1), p, p));
            }
        }

        /// <summary>Blue tint under water and the air left.</summary>
        void DrawDiveOverlay()
        {
            if (!diving) return;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.05f, 0.25f, 0.45f, 0.3f));
            // The fraction of air left, clamped to 0..1; below 0.25 the bar and label turn red,
            // and at 0 the label asks the player to surface.
            float air = Mathf.Clamp01((AirSeconds - (Time.time - diveEnterT)) / AirSeconds);
            Rect r = new Rect(Gui.W / 2f - 160, 90, 320, 14);
            Gui.Text(new Rect(r.x, r.y - 24, r.width, 22), air > 0f ? "AR" : "SEM AR — suba!", 16, air > 0.25f ? Color.white : VoxelFactory.Hex("ff8a7a"), TextAnchor.MiddleCenter, 1);
            Gui.Bar(r, air, air > 0.25f ? VoxelFactory.Hex("8af0ff") : VoxelFactory.Hex("ff5a4a"), new Color(1, 1, 1, 0.12f));
        }
    }
}
