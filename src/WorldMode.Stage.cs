/*
 * Replays combat effects and sounds sent by other players, and lays out the sky world's outer ring
 * and its concert stage. OnFxBroadcast receives a length-prefixed blob from a remote fighter. If
 * that fighter is within 70 units of the local player, ReplayWorldFx walks the blob as a stream of
 * one-byte opcodes, each followed by its own fixed argument layout. BuildOuterDistricts places
 * gates, roads, lamps, gazebos, houses, trees and flower beds on rings around the origin, drawing
 * random spots from the shared srng and using Reserve/IsReserved so later pieces avoid earlier
 * ones. BuildStage builds the stage geometry, hands panels, spotlights, spark points and an audio
 * source to a StageShow component, then places the day's artist and a seeded crowd of fans.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- multiplayer no céu: RPC de música/efeito + sync por intervalo fixo ----
        void OnFxBroadcast(uint from, System.IO.BinaryReader r)
        {
            // The payload is read in full before any early return, so the outer reader ends past
            // it whether the event is replayed or dropped.
            int len = r.ReadInt32();
            byte[] data = r.ReadBytes(len);
            Fighter rem = RemoteFighter(from);
            // Events are ignored when the sender has no fighter here or there is no local player,
            // since the distance below needs both.
            if (rem == null || player == null) return;
            float dist = (rem.transform.position - player.transform.position).magnitude;
            // Beyond 70 units nothing is replayed. Between 45 and 70 units visuals still play but
            // sounds are silent, because ReplayWorldFx's volume reaches zero at 45.
            if (dist > 70f) return;
            // A malformed blob throws from inside the reader; the exception is logged and
            // swallowed, and any ops decoded before the failure have already been shown.
            try
            {
                ReplayWorldFx(from, data, dist);
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("[Velterex] efeito remoto inválido: " + e.Message); }
        }
        /// <summary>
        /// Decodes the blob as opcodes until the stream ends. Ops that are not replayed for a
        /// remote sender are still read field by field and thrown away, because consuming their
        /// bytes is the only way to reach the next opcode.
        /// </summary>
        static void ReplayWorldFx(uint from, byte[] data, float dist)
        {
            // Moves a sender's projectile id into its own block so that non-negative ids from
            // different senders don't collide: sender 3 with id 42 gives 300042. The largest
            // value, 19999*100000 + 99999, still fits in an int. Senders 20000 apart share a
            // block.
            int Map(int id) { return (int)(from % 20000u) * 100000 + id % 100000; }
            // Linear falloff with distance: 0 units gives 1, 22.5 gives 0.5, and 45 or more gives
            // 0.
            float vol = Mathf.Clamp01(1f - dist / 45f);
            using var ms = new System.IO.MemoryStream(data);
            using var rd = new System.IO.BinaryReader(ms);
            // Each op must consume exactly its own fields; one misread field shifts every later
            // opcode.
            while (ms.Position < ms.Length)
            {
                var op = (EvOp)rd.ReadByte();
                switch (op)
                {
                    // This case and the similar ones below read and discard their fields, keeping
                    // the stream aligned without playing anything.
                    case EvOp.HitStop: rd.ReadSingle(); rd.ReadSingle(); break;
                    case EvOp.SlowMo: rd.ReadSingle(); break;
                    case EvOp.Shake: rd.ReadSingle(); rd.ReadSingle(); break;
                    case EvOp.Flash: BinExt.Col(rd); rd.ReadSingle(); break;
                    case EvOp.SpeedLines: rd.ReadSingle(); BinExt.Col(rd); break;
                    case EvOp.Banner: rd.ReadString(); rd.ReadString(); BinExt.Col(rd); rd.ReadSingle(); break;
                    case EvOp.Text: rd.ReadString(); BinExt.V3(rd); BinExt.Col(rd); rd.ReadSingle(); rd.ReadSingle(); break;
                    case EvOp.Burst:
                        {
                            Vector3 bp = BinExt.V3(rd); Color c = BinExt.Col(rd);
                            // The read order here must match the order in which the sender wrote
                            // the fields.
                            int n = rd.ReadInt32(); float speed = rd.ReadSingle(), size = rd.ReadSingle(), life = rd.ReadSingle(), grav = rd.ReadSingle(), spread = rd.ReadSingle();
                            // A leading flag says whether a second colour follows; when it is
                            // false, no colour bytes are present.
                            Color? c2 = rd.ReadBoolean() ? (Color?)BinExt.Col(rd) : null;
                            Fx.Burst(bp, c, n, speed, size, life, grav, spread, c2);
                            break;
                        }
                    // C# evaluates arguments left to right, so the reads inside the call happen in
                    // parameter order and match the written layout.
                    case EvOp.Sparks: Fx.Sparks(BinExt.V3(rd), BinExt.V3(rd), BinExt.Col(rd), rd.ReadInt32(), rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle()); break;
                    case EvOp.SlashArc: Fx.SlashArc(BinExt.V3(rd), BinExt.V3(rd), rd.ReadSingle(), rd.ReadSingle(), BinExt.Col(rd), rd.ReadSingle(), rd.ReadBoolean(), rd.ReadSingle(), rd.ReadSingle()); break;
                    case EvOp.Ring: Fx.Ring(BinExt.V3(rd), rd.ReadSingle(), BinExt.Col(rd), rd.ReadInt32(), rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle()); break;
                    case EvOp.Pillar: Fx.Pillar(BinExt.V3(rd), BinExt.Col(rd), rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle()); break;
                    case EvOp.Lightning: Fx.Lightning(BinExt.V3(rd), BinExt.V3(rd), BinExt.Col(rd), rd.ReadSingle(), rd.ReadInt32(), rd.ReadSingle()); break;
                    case EvOp.Afterimage: rd.ReadInt32(); BinExt.Col(rd); rd.ReadSingle(); break;
                    case EvOp.Shatter: rd.ReadInt32(); BinExt.V3(rd); break;
                    case EvOp.Mote: Fx.Mote(BinExt.V3(rd), BinExt.V3(rd), BinExt.Col(rd), BinExt.Col(rd), rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle()); break;
                    case EvOp.Sound:
                        {
                            Snd s = (Snd)rd.ReadByte();
                            float baseVol = rd.ReadSingle(), pitch = rd.ReadSingle(), vary = rd.ReadSingle();
                            // Below a vol of 0.05 the sound is skipped, which means a distance
                            // above 42.75. At 30 units vol is about 0.33, so a base volume of 1
                            // plays at about 0.27.
                            if (vol > 0.05f) Sfx.Play(s, baseVol * vol * 0.8f, pitch, vary);
                            break;
                        }
                    case EvOp.Focus: rd.ReadInt32(); rd.ReadSingle(); rd.ReadSingle(); break;
                    case EvOp.Ripple: BinExt.V3(rd); rd.ReadSingle(); rd.ReadSingle(); break;
                    case EvOp.SpawnProj:
                        {
                            int id = rd.ReadInt32();
                            Vector3 p = BinExt.V3(rd), fwd = BinExt.V3(rd);
                            Color c = BinExt.Col(rd);
                            float sp = rd.ReadSingle(), life = rd.ReadSingle();
                            // The id is remapped through Map so that a later Despawn from the same
                            // sender finds this projectile.
                            Projectile.SpawnVisual(Map(id), p, fwd, c, sp, life);
                            break;
                        }
                    case EvOp.SpawnRune: RuneMine.Create(null, BinExt.V3(rd), BinExt.Col(rd), true); break;
                    case EvOp.SpawnHole: BlackHole.Create(null, BinExt.V3(rd), BinExt.Col(rd), true); break;
                    // Uses the same Map as SpawnProj, so a Despawn only reaches projectiles this
                    // sender spawned.
                    case EvOp.Despawn: Projectile.Despawn(Map(rd.ReadInt32())); break;
                    case EvOp.Card:
                        {
                            Vector3 p = BinExt.V3(rd); int kind = rd.ReadInt32(); float face = rd.ReadSingle();
                            Fx.ArcanaCard(p, kind, face); break;
                        }
                    case EvOp.Ground:
                        {
                            // The trailing kind is one byte here, while Card sends its kind as an
                            // int.
                            Vector3 p = BinExt.V3(rd); float rad = rd.ReadSingle(); Color c = BinExt.Col(rd); float life = rd.ReadSingle(); int kind = rd.ReadByte();
                            Fx.Ground(p, rad, c, life, kind); break;
                        }
                    case EvOp.Angel:
                        {
                            Vector3 p = BinExt.V3(rd); float span = rd.ReadSingle(), life = rd.ReadSingle();
                            Fx.Angel(p, span, life); break;
                        }
                    case EvOp.Warp:
                        {
                            Vector3 p = BinExt.V3(rd); Color c = BinExt.Col(rd); bool into = rd.ReadBoolean();
                            Fx.Warp(p, c, into); break;
                        }
                    case EvOp.Impact:
                        {
                            Vector3 p = BinExt.V3(rd); Vector3 n = BinExt.V3(rd); Color c = BinExt.Col(rd);
                            float sc = rd.ReadSingle(); int res = rd.ReadByte();
                            Fx.Impact(p, n, c, sc, res); break;
                        }
                    case EvOp.Spell:
                        {
                            byte kind = rd.ReadByte(); Vector3 from2 = BinExt.V3(rd);
                            float scale = rd.ReadSingle(), life = rd.ReadSingle(); Color c = BinExt.Col(rd);
                            Fx.Spell(kind, from2, scale, life, c); break;
                        }
                    // An unknown opcode ends the replay: its field layout is not known, so the
                    // rest of the blob can't be located.
                    default: return;
                }
            }
        }

        /// <summary>
        /// BuildStage reads the artist's name, title, look, extras and song from this.
        /// </summary>
        public static StageArtist CurrentArtist => Koerai;
        /// <summary>
        /// Everything here lies between a radius of about 120 and 365 around the origin. The loops
        /// share srng, so adding or removing any draw changes every placement that follows it.
        /// Later loops rely on the Reserve calls made by earlier ones to keep pieces apart.
        /// </summary>
        void BuildOuterDistricts()
        {
            int slots = 40;
            for (int i = 0; i < slots; i++)
            {
                // The half-slot offset keeps posts off the exact axes: with 40 slots the step is 9
                // degrees and the first post sits 4.5 degrees round.
                float ang = (i + 0.5f) / slots * Mathf.PI * 2f;
                float px = Mathf.Cos(ang) * 120f, pz = Mathf.Sin(ang) * 120f;
                // Spots within 7 units of either axis are skipped, because the cross roads run
                // along the axes.
                if (Mathf.Abs(px) < 7f || Mathf.Abs(pz) < 7f) continue;
                SB(px, 0f, pz, 0.4f, 3.4f, 0.4f, C("d9b75a"), true, false);
                SB(px, 3.4f, pz, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true);
                // SB heights are given from the ground, while light and seat positions add SkyY
                // themselves.
                AddNightLight(new Vector3(px, SkyY + 3.8f, pz), C("ffe0a0"), 11f, 1.2f);
            }
            // estradas em cruz (dois braços por eixo)
            Vector2[] dirs = {new Vector2(1,0), new Vector2(-1,0), new Vector2(0,1), new Vector2(0,-1)};
            foreach (var d in dirs)
            {
                // This vector is perpendicular to the road direction and is used to put gate
                // pillars and lamps on either side of the road.
                Vector2 perp = new Vector2(-d.y, d.x);
                float halfRoad = 12f / 2f;
                // Two gates per arm, at radius 120 and 246.
                foreach (float armR in new[] { 120f, 246f })
                {
                    Vector2 road = d * armR;
                    for (int s = -1; s <= 1; s += 2)
                    {
                        // Pillars sit 5.2 units to each side of the road's centre line.
                        Vector2 side = road + perp * 5.2f * s;
                        SB(side.x, 0f, side.y, 1.2f, 6.5f, 1.2f, C("f8f4ec"), true, false);
                        SB(side.x, 6.5f, side.y, 1.5f, 0.4f, 1.5f, C("d9b75a"), false, false);
                    }
                    bool alongX = d.x != 0;
                    // The lintel spans across the road: for an arm along x it is long in z, and
                    // the other way round for arms along z.
                    SB(road.x, 6.5f, road.y, alongX ? 1.2f : 11.6f, 1f, alongX ? 11.6f : 1.2f, C("f8f4ec"), false, false);
                    SB(road.x, 7.5f, road.y, 0.7f, 0.7f, 0.7f, C(""), false, true);
                }
                // Lamps go at 132, 156, and so on up to 348 along each arm, one on each side, 5.4
                // from the centre line.
                for (float off = 132f; off < 363f; off += 24f)
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Vector2 p = d * off + perp * (halfRoad - 0.6f) * side;
                        // The distance is measured against a point 16 units past StageCenter along
                        // z.
                        if ((p - new Vector2(StageCenter.x, StageCenter.z + 16f)).magnitude < 50f) continue; // não vaza pelo palco
                        // Drops the 252 step, which falls next to the outer gate at 246; the tree
                        // for that step is dropped with it.
                        if (off > 238f && off < 254f) continue;
                            SB(p.x, 0f, p.y, 0.35f, 3.2f, 0.35f, C("d9b75a"), true, false);
                            SB(p.x, 3.35f, p.y, 0.55f, 0.55f, 0.55f, C("ffe8a0"), false, true);
                            AddNightLight(new Vector3(p.x, SkyY + 3.6f, p.y), C("ffe0a0"), 10f, 1.2f);
                            // Trees sit 12 units further out and 8 to the side, past the road's
                            // half-width of 6. They are placed only when more than 52 units from
                            // the stage point and inside radius 365.
                            Vector2 pp = d * (off + 12f) + perp * 8f * side;
                            if ((pp - new Vector2(StageCenter.x, StageCenter.z + 16f)).magnitude > 52f && pp.magnitude < 365f)
                            {
                                SB(pp.x, 0f, pp.y, 1.6f, 0.4f, 1.6f, C(""), true, false);
                                ElvenTree(pp.x, pp.y, 0.8f, (int)off + side, false);
                            }
                    }
            }
            // anel de postes entre os braços
            for (int lp = 0; lp < 48; lp++)
            {
                // 48 lamps at radius 241.5. The half-step offset of 3.75 degrees keeps them off
                // the road axes.
                float la = (lp + 0.5f) / 48f * Mathf.PI * 2f;
                float lx = Mathf.Cos(la) * 241.5f, lz = Mathf.Sin(la) * 241.5f;
                if (Mathf.Abs(lx) < 7f || Mathf.Abs(lz) < 7f) continue;
                if ((new Vector2(lx, lz) - new Vector2(StageCenter.x, StageCenter.z + 16f)).magnitude < 50f) continue;
                SB(lx, 0f, lz, 0.35f, 3.2f, 0.35f, C("d9b75a"), true, false);
                SB(lx, 3.35f, lz, 0.55f, 0.55f, 0.55f, C("ffe8a0"), false, true);
                AddNightLight(new Vector3(lx, SkyY + 3.6f, lz), C("ffe0a0"), 10f, 1.2f);
            }
            // gazebos (relaxar)
            for (int gz = 0; gz < 4; gz++)
            {
                // Gazebos sit on the diagonals (45, 135, 225 and 315 degrees) at radius 200,
                // between the road arms.
                float gang = (gz * 90f + 45f) * Mathf.Deg2Rad;
                Gazebo(Mathf.Cos(gang) * 200f, Mathf.Sin(gang) * 200f);
                // Reserved with radius 12 so that houses, trees and flower beds placed later keep
                // clear of them.
                Reserve(Mathf.Cos(gang) * 200f, Mathf.Sin(gang) * 200f, 12f);
            }
            // mansões do anel externo (poucas, intercaladas com árvores)
            string[] mansionRoofs = {"2f8a7a", "3d8fb5", "4aa88a", "d9b75a", "7a6ab8", "b85a7a"};
            // Stops at 52 houses or 2500 attempts, whichever comes first. h only advances when a
            // house is placed, so a rejected spot costs only a try.
            for (int h = 0, tries = 0; h < 52 && tries < 2500; tries++)
            {
                // Angle and radius are both uniform, with the radius from 132 to 357, so spots are
                // denser per area near the inner edge.
                float ang = (float)srng.NextDouble() * Mathf.PI * 2f, rr = 132f + (float)srng.NextDouble() * 225f;
                float hx = Mathf.Cos(ang) * rr, hz = Mathf.Sin(ang) * rr;
                if (IsReserved(hx, hz, 7f)) continue;
                // Scale runs from 0.95 to 1.4, and the reserved radius grows with it: 7.5 * hs
                // gives 9 at a scale of 1.2.
                float hs = 0.95f + (float)srng.NextDouble() * 0.45f;
                // Roof colours cycle through the six entries by house index.
                ElvenHouse(hx, hz, hs, C(mansionRoofs[h % mansionRoofs.Length]));
                Reserve(hx, hz, 7.5f * hs); h++;
            }
            // ---- parques e jardins: até 300 árvores soltas ----
            int planted = 0;
            // At most 300 trees within 9000 attempts, over a radius of 126 to 365.
            for (int tries = 0; tries < 9000 && planted < 300; tries++)
            {
                float a2 = (float)srng.NextDouble() * Mathf.PI * 2f, rr2 = 126f + (float)srng.NextDouble() * 239f;
                float tx = Mathf.Cos(a2) * rr2, tz = Mathf.Sin(a2) * rr2;
                if (IsReserved(tx, tz, 1.5f)) continue;
                // só onde o bioma fluido é "parque/jardim" (ruído ≥ corte): sem mancha no deserto;
                // e ainda garante uma mínima população espalhada entre os anéis
                if (Mathf.PerlinNoise(tx * 0.035f + 70f, tz * 0.035f + 70f) < 0.42f && srng.NextDouble() < 0.7) continue;
                float th2 = 0.9f + (float)srng.NextDouble() * 0.9f;
                ElvenTree(tx, tz, th2, planted, false);
                // The reserved radius scales with th2 (3.2 * th2), so bigger trees push later
                // pieces further away.
                Reserve(tx, tz, 3.2f * th2); planted++;
            }
            // canteiros com flores de várias cores
            {
                string[] flowerCols = { "ff8fc0", "ffd23f", "ffffff", "b88aff", "ff5a6a" };
                // Up to 90 beds within 3000 attempts; i only advances when a bed is placed.
                for (int i = 0, tries = 0; i < 90 && tries < 3000; tries++)
                {
                    float ang = (float)srng.NextDouble() * Mathf.PI * 2f, rr = 128f + (float)srng.NextDouble() * 235f;
                    float qx = Mathf.Cos(ang) * rr, qz = Mathf.Sin(ang) * rr;
                    if (IsReserved(qx, qz, 1f)) continue;
                    SB(qx, 0f, qz, 2.4f, 0.4f, 2.4f, C(""), true, false);
                    SB(qx, 0.4f, qz, 2f, 0.3f, 2f, C("7cc45f"), false, false); // ervas no topo
                    // Four flowers sit on a 2-by-2 grid, 1.2 apart in x and 1 apart in z. The
                    // colour index (i + k) mod 5 shifts by one for each bed.
                    for (int k = 0; k < 4; k++)
                        SB(qx - 0.6f + (k % 2) * 1.2f, 0.7f, qz - 0.5f + (k / 2) * 1f, 0.3f, 0.3f, 0.3f, C(flowerCols[(i + k) % flowerCols.Length]), false, false);
                    Reserve(qx, qz, 2f); i++;
                }
            }
        }

        /// <summary>
        /// Builds one gazebo centred on (x, z) and registers four seats; the caller reserves its
        /// ground.
        /// </summary>
        void Gazebo(float x, float z)
        {
            // Six posts on a circle of radius 5, spaced 60 degrees apart.
            for (int p = 0; p < 6; p++)
            {
                float ang = p / 6f * Mathf.PI * 2f;
                SB(x + Mathf.Cos(ang) * 5f, 0f, z + Mathf.Sin(ang) * 5f, 0.6f, 4.2f, 0.6f, C("f8f4ec"), true, false);
            }
            SB(x, 0f, z, 11f, 0.3f, 11f, C("ece6d8"), true, false);
            // Three stacked roof slabs narrowing from 11.6 to 4.4, with a small block on top.
            SB(x, 4.2f, z, 11.6f, 0.4f, 11.6f, C(""), false, false);
            SB(x, 4.6f, z, 8f, 0.5f, 8f, C(""), false, false);
            SB(x, 5.1f, z, 4.4f, 0.5f, 4.4f, C(""), false, false);
            SB(x, 5.6f, z, 0.6f, 0.6f, 0.6f, C(""), false, true);
            AddNightLight(new Vector3(x, SkyY + 3.6f, z), C(""), 12f, 1.2f);
            // bancos sentáveis nas quatro faces
            foreach (Vector2 f in new[] { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) })
            {
                // Benches sit 3.2 out from the centre, inside the ring of posts at radius 5.
                Vector2 bp = new Vector2(x, z) + f * 3.2f;
                bool alongX = f.x != 0f;
                SB(bp.x, 0.3f, bp.y, alongX ? 0.9f : 2.6f, 0.45f, alongX ? 2.6f : 0.9f, C("d9b75a"), false, false);
                // Each yaw turns the sitter toward the gazebo centre: the bench at +x gets -90, at
                // -x gets 90, at +z gets 180, and at -z gets 0.
                float face = alongX ? (f.x > 0f ? -90f : 90f) : (f.y > 0f ? 180f : 0f);
                seats.Add(new Seat { pos = new Vector3(bp.x, SkyY + 0.3f, bp.y), yaw = face, label = "Sentar no banco" });
            }
        }

        // ---- palco do artista: piso + escada + telão ----
        void BuildStage()
        {
            // The front of the stage faces +z; the stairs, guard rail, bleachers and fans all lie
            // on that side.
            Vector3 origin = StageCenter;
            float w = 30f, d = 16f; // largura x profundidade
            // With d = 16, faceZ is 8 units in front of the centre.
            float faceZ = origin.z + d / 2f; // face frontal, viradas para a plateia
            var stone = C("1c1622");
            var rim = C("2a2030");
            var glow = C("d0142a");
            SB(origin.x, 0f, origin.z, w, StageH, d, stone, true, false); // bloco do palco
            SB(origin.x, StageH - 0.05f, origin.z + 1f, w - 4f, 0.08f, d - 6f, C(""), false, false);
            SB(origin.x, StageH - 0.02f, faceZ - 0.25f, w, 0.12f, 0.3f, glow, false, true); // frisa emissiva
            SB(origin.x, 0.3f, faceZ + 0.02f, w, 0.12f, 0.06f, glow, false, true);
            // escada central voltada para a plateia
            SB(origin.x, 0f, faceZ + 4f, 4f, StageH, 8f, stone, true, false);
            // The central stair runs 8 units out from the stage face, is 4 wide and reaches full
            // stage height, with a thin glowing strip along its middle.
            SB(origin.x, StageH - 0.02f, faceZ + 4f, 0.2f, 0.06f, 8f, glow, false, true);
            // degrau largo na frente liga ao chão da praça
            SB(origin.x, 0f, faceZ + 9f, 9f, StageH, 4f, stone, true, false);
            // A glow strip along the outer edge of the 4-deep step block centred at faceZ + 9.
            SB(origin.x, StageH - 0.02f, faceZ + 10.9f, 9f, 0.1f, 0.2f, glow, false, true);
            // rampas laterais
            foreach (float sdx in new[] {-1f, 1f})
                for (int r = 0; r < 4; r++)
                    SB(origin.x + sdx * (w / 2f + 1.6f), 0f, faceZ - 3f - r * 0.9f, 3f, StageH * (r + 1) / 4f, 0.9f, rim, true, false);
            // costas do palco
            SB(origin.x, StageH, origin.z - d / 2f + 0.6f, w + 2f, 13.5f, 1f, stone, true, false);
            // laterais: torres com LEDs, cabine do DJ
            foreach (float sgn in new[] {-1f, 1f})
            {
                // On each side, one tower stands at the front corner and one at the back, each
                // 16.5 high, with eight bands spaced 2 apart from a height of 1.
                foreach (float pz in new[] { faceZ - 1f, origin.z - d / 2f + 0.6f })
                {
                    SB(origin.x + sgn * (w / 2f + 0.4f), 0f, pz, 0.9f, 16.5f, 0.9f, C(""), true, false);
                    for (int led = 0; led < 8; led++)
                        SB(origin.x + sgn * (w / 2f + 0.4f), 1f + led * 2f, pz, 1.05f, 0.12f, 1.05f, C("c9ced8"), false, false);
                }
                // A beam joins the tops of the front and back towers on each side.
                SB(origin.x + sgn * (w / 2f + 0.4f), 16.5f, origin.z - 0.5f, 0.9f, 0.9f, d - 1f, C(""), false, false);
                SB(origin.x + sgn * (w / 2f + 4.6f), 0f, faceZ - 1.5f, 3.2f, 6.4f, 3f, C("141018"), true, false); // cabine do DJ
                for (int s = 0; s < 3; s++)
                    SB(origin.x + sgn * (w / 2f + 4.6f), 1.1f + s * 2f, faceZ - 0f, 1.6f, 1.6f, 0.1f, C("2c2834"), false, false);
            }
            // treliça acima do palco
            SB(origin.x, 16.5f, faceZ - 1f, w + 1.8f, 0.9f, 0.9f, C(""), false, false);
            // guard-rail de frente
            for (float gx = -13f; gx <= 13f; gx += 2f)
                if (Mathf.Abs(gx) > 3f) SB(origin.x + gx, 0f, faceZ + 2.6f, 2.05f, 1.1f, 0.3f, C("c9ced8"), true, false);
            // arquibancadas: 3 filas de cada lado, 42 lugares
            for (int row = 0; row < 3; row++)
            {
                // Rows start 50 units from the stage centre on the +z side and step back 1.6 each,
                // rising 0.5 per row (0.5, 1.0, 1.5); seats sit on each row's top.
                float rz = origin.z + 50f + row * 1.6f;
                foreach (int sdx in new[] {-1, 1})
                {
                    float sx = origin.x + sdx * 13f;
                    SB(sx, 0f, rz, 16f, 0.5f + row * 0.5f, 1.6f, row % 2 == 0 ? C("") : C("ece6d8"), true, false);
                    for (int c2 = -3; c2 <= 3; c2++)
                        seats.Add(new Seat { pos = new Vector3(sx + c2 * 2f, SkyY + 0.5f + row * 0.5f, rz), yaw = 180f, height = 0.5f, label = "Assistir ao show" });
                }
            }
            // ---- telão: painel de LEDs (14x6 = 84) em ponto fixo, sem rotação
            var stageGo = new GameObject("PalcoCeleste");
            // Parented under skyRoot along with the other sky objects.
            stageGo.transform.SetParent(skyRoot, false);
            stageGo.transform.position = origin;
            var show = stageGo.AddComponent<StageShow>();
            show.center = origin;
            {
                // Panels are stored column-major at index c * pr + r. StageShow receives the
                // column and row counts alongside them, so this order and the counts must stay in
                // step.
                int pc = 14, pr = 6;
                Renderer[] panels = new Renderer[pc * pr];
                // Each panel is about 2.14 by 1.75; trimming 0.12 from each leaves a gap between
                // neighbours.
                float panW = w / pc, panH = 10.5f / pr;
                for (int c = 0; c < pc; c++)
                    for (int r = 0; r < pr; r++)
                    {
                        // Panels sit just in front of the back wall and start 2.4 above the stage
                        // top.
                        var pPos = new Vector3(origin.x - w / 2f + panW * (c + 0.5f),
                                               origin.y + StageH + 2.4f + panH * (r + 0.5f),
                                               origin.z - d / 2f + 1.15f);
                        // Each panel is created at the local origin, then moved to its world
                        // position.
                        var pg = VoxelFactory.Cube(stageGo.transform, Vector3.zero,
                            new Vector3(panW - 0.12f, panH - 0.12f, 0.1f), C(""), true, false, true, "v");
                        pg.transform.position = pPos;
                        panels[c * pr + r] = pg.GetComponent<Renderer>();
                    }
                show.panels = panels; show.panelCols = pc; show.panelRows = pr;
            }
            // refletores
            var spLights = new Light[4];
            var spPivots = new Transform[4];
            // Four spotlights, 7 apart from x -10.5 to 10.5, hung at a height of 16 along the
            // front truss line.
            for (int i = 0; i < 4; i++)
            {
                var pv = new GameObject("Spot" + i).transform;
                pv.SetParent(stageGo.transform, false);
                pv.position = new Vector3(origin.x - 10.5f + i * 7f, origin.y + 16f, faceZ - 1f);
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.3f), new Vector3(0.7f, 0.7f, 0.9f), C("2a2433"), false, false, true, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.78f), new Vector3(0.55f, 0.55f, 0.06f), C(""), true, false, true, "v");
                var lt = pv.gameObject.AddComponent<Light>();
                // The spotlights start disabled at zero intensity; StageShow receives them through
                // show.spots.
                lt.type = LightType.Spot; lt.range = 34f; lt.spotAngle = 32f; lt.intensity = 0f;
                lt.shadows = LightShadows.None; lt.renderMode = LightRenderMode.ForcePixel; lt.enabled = false;
                pv.localRotation = Quaternion.Euler(70f, 0f, 0f); // apontados para a pista
                spLights[i] = lt; spPivots[i] = pv;
            }
            show.spots = spLights; show.spotPivots = spPivots;
            // Two spark points on the stage top, each 1 unit in from a side edge near the front.
            show.sparkAt = new Vector3[] {
                new Vector3(origin.x - w / 2f + 1f, origin.y + StageH + 0.3f, faceZ - 0.5f),
                new Vector3(origin.x + w / 2f - 1f, origin.y + StageH + 0.3f, faceZ - 0.5f) };
            AddNightLight(new Vector3(origin.x, origin.y + 6f, faceZ + 6f), C("ff6a80"), 18f, 1.4f);

            // ---- artista do dia sobe ao palco ----
            var ar = CurrentArtist;
            Vector3 idlePos = new Vector3(origin.x, origin.y + StageH, faceZ - 3.5f);
            // The idol's interactable is looked up below as the last entry of interactables.
            stageIdol = MakeNpc(ar.name, ar.title, idlePos, ar.look.Invoke(), OpenArtistDialog);
            stageIdol.fixedFacing = true;
            ar.extras?.Invoke(stageIdol.model);
            stageIdol.model.CollectRenderers();
            stageIdol.custom = IdolDance;
            // a interação respeita o palco inteiro
            var idolBond = interactables[interactables.Count - 1];
            // Placed out on the stairs in front of the stage with radius 6, so the artist can be
            // reached from the floor.
            idolBond.pos = new Vector3(origin.x, origin.y, faceZ + 3.6f);
            idolBond.radius = 6f;
            // a música sai do meio do palco
            var sgo = new GameObject("StageSong");
            sgo.transform.SetParent(stageGo.transform, false);
            sgo.transform.position = idlePos + Vector3.up * 2f;
            var ssrc = sgo.AddComponent<AudioSource>();
            ssrc.clip = BardSong.Clip(ar.song);
            // playOnAwake is off, so the clip stays silent until something plays the source;
            // show.src hands it to StageShow.
            ssrc.loop = true; ssrc.playOnAwake = false; ssrc.spatialBlend = 1f;
            // Full volume within 30 units, fading linearly to silence at 100.
            ssrc.rolloffMode = AudioRolloffMode.Linear; ssrc.minDistance = 30f; ssrc.maxDistance = 100f;
            ssrc.dopplerLevel = 0f;
            show.src = ssrc;
            // ---- plateia contemplando: elfinhos walk-idle nos corredores do show ----
            var crowd = new System.Random(77);
            for (int f = 0; f < 14; f++)
            {
                // corredores laterais e centrais do show
                float fx = -14f + (f % 7) * 4.6f + (float)crowd.NextDouble() * 1.2f;
                // Fans stand in two rows of seven. f % 7 picks a column 4.6 apart starting at -14,
                // and f / 7 picks a row 4.5 apart; each position gets a little jitter.
                float fz = faceZ + 6.5f + (f / 7) * 4.5f + (float)crowd.NextDouble() * 1.5f;
                // Fans in the middle band near the front are pushed 3 units outward to clear the
                // stair and step; for example, fx of -0.2 becomes -3.2.
                if (Mathf.Abs(fx) < 5.5f && fz < faceZ + 12f) fx += fx < 0f ? -3f : 3f;
                var fgo = new GameObject("Fan" + f);
                fgo.transform.SetParent(skyRoot, false);
                fgo.transform.position = new Vector3(origin.x + fx, SkyY, fz);
                var model = VoxelFactory.BuildCharacter(fgo.transform, RandomElfLook(crowd), Gui.Accent);
                // Turned 180 degrees to face -z, toward the stage.
                model.root.rotation = Quaternion.Euler(0f, 180f, 0f); // de frente para o palco
                // bastão de luz brilhando
                VoxelFactory.Cube(model.handR, new Vector3(0f, -0.2f, 0.05f), new Vector3(0.07f, 0.45f, 0.07f), f % 3 == 0 ? C("") : C(""), true, false, true, "v").name = "LightStick";
                var sf = fgo.AddComponent<StageFan>();
                sf.model = model;
                // Each StageFan gets a random offset between 0 and 3.
                sf.offset = (float)crowd.NextDouble() * 3f;
            }
        }
    }
}
