using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // The sky city's fixed layout points, the buildings that stand on them and their effects.
    public partial class WorldMode
    {
        // Inner ring (r < 55): plaza, colosseum to the north, descent circle, warehouse.
        static readonly Vector3 ColoCenter = new Vector3(0f, SkyY, 84f);
        // the colosseum's gate, facing the plaza (BuildColosseum: gate at 270°, wallR + 1.6)
        static readonly Vector3 ColoGate = new Vector3(0f, SkyY, 84f - 30.3f - 1.6f);
        static readonly Vector3 SkyDescend = new Vector3(30f, SkyY, 32f);
        static readonly Vector3 WarehousePos = new Vector3(-38f, SkyY, -18f);
        // Middle ring (124 < r < 241), off the cardinal roads and the gazebos on the diagonals.
        static readonly Vector3 StageCenter = new Vector3(0f, SkyY, -198f);
        static readonly Vector3 CathedralPos = new Vector3(168.6f, SkyY, 69.8f);
        static readonly Vector3 TowerPos = new Vector3(-168.6f, SkyY, 69.8f);
        static readonly Vector3 CastlePos = new Vector3(-168.6f, SkyY, -69.8f);
        static readonly Vector3 StablePos = new Vector3(168.6f, SkyY, -69.8f);
        // where the guild guardian stands, at the door of the sage's tower (DrawGuildTab)
        static readonly Vector3 GuildPos = new Vector3(-17f, SkyY, -37f);

        void ReserveTowerCastle()
        {
            Reserve(TowerPos.x, TowerPos.z, 30f);
            Reserve(CastlePos.x, CastlePos.z, 36f);
            Reserve(GuildPos.x, GuildPos.z, 6f);
        }

        void ReserveStable() { Reserve(StablePos.x, StablePos.z, 29f); }

        // ------------------------------------------------------------ grand tavern
        /// <summary>The big two-storey tavern: a wide hall with a gallery along the back wall, hidden while the player is inside.</summary>
        TavernInfo BuildGrandTavern(string name, Vector2 o, Color roofCol)
        {
            const float w = 26f, d = 20f, upperY = 3.2f;
            var info = BuildTavern(name, o, w, d, 0, roofCol, 4.6f);
            var deck = new List<WorldGen.Box>();
            Color wood = C("8a6040"), woodD = C("5a3a22");
            // gallery floor along the back, rails, posts and a stair on the north side
            TB(o, 0, 0, upperY, -d / 2 + 2.6f, w - 1.6f, 0.25f, 4f, wood, false, false, deck);
            TB(o, 0, 0, upperY + 0.25f, -d / 2 + 4.5f, w - 1.6f, 0.9f, 0.15f, woodD, false, false, deck);
            for (float px = -w / 2 + 2f; px < w / 2 - 1f; px += 4f)
                TB(o, 0, px, 0f, -d / 2 + 4.5f, 0.35f, upperY, 0.35f, woodD, false, false, deck);
            for (int s = 0; s < 8; s++)
                TB(o, 0, w / 2 - 1.6f, s * upperY / 8f, -d / 2 + 5f + s * 0.8f, 1.8f, 0.3f, 0.8f, wood, false, false, deck);
            string[] barrels = { "8a6040", "6a4628" };
            for (int b = 0; b < 5; b++)
                TB(o, 0, -w / 2 + 3f + b * 2.2f, upperY + 0.25f, -d / 2 + 1.6f, 1.2f, 1.4f, 1.2f, C(barrels[b % 2]), false, false, deck);
            info.upper = WorldGen.BuildBoxMesh(skyRoot, "Galeria_" + name, deck, gen.LitMat, gen.GlowMat, false, false);
            info.upperY = upperY;
            return info;
        }

        /// <summary>Hides a tavern's gallery while the player stands under it, so the camera sees the hall.</summary>
        void UpdateTavernFloors(Vector3 pp)
        {
            foreach (var ti in taverns)
            {
                if (ti.upper == null) continue;
                bool under = ti == curTavern && pp.y < SkyY + ti.upperY;
                if (ti.upper.activeSelf == under) ti.upper.SetActive(!under);
            }
        }

        // ------------------------------------------------------------ guild hall
        /// <summary>The guild court at the sage tower's door: banners, a desk and Lyra, the guild guardian.</summary>
        void BuildGuildHall()
        {
            Vector3 g = GuildPos;
            SB(g.x, 0f, g.z, 8f, 0.2f, 8f, C("ece6d8"));
            SB(g.x - 1.5f, 0.2f, g.z - 1.2f, 3.2f, 1.1f, 1f, C("8a6040"));
            SB(g.x - 1.5f, 1.3f, g.z - 1.2f, 3.4f, 0.12f, 1.2f, C("d9b75a"), false);
            string[] flags = { "c0453c", "3d6fb5", "2f8a7a", "d9b75a" };
            for (int i = 0; i < 4; i++)
            {
                float fx = g.x - 3.5f + i * 2.3f, fz = g.z + 3.4f;
                SB(fx, 0.2f, fz, 0.2f, 4.6f, 0.2f, C("6a4628"));
                SB(fx + 0.55f, 2.8f, fz, 1f, 1.8f, 0.08f, C(flags[i]), false);
            }
            AddNightLight(new Vector3(g.x, SkyY + 3.5f, g.z), C("ffe0a0"), 10f, 1.1f);
            MakeNpc("Lyra", "Guardiã das Guildas", new Vector3(g.x - 1.5f, SkyY + 0.2f, g.z - 2.4f),
                new CharacterLook { gender = 1, eyeStyle = 2, outfitStyle = 5, hairStyle = 6,
                    hairO = C("c8d8f0"), outfitO = C("3d6fb5"), accentO = C("d9b75a"), accessory = 4 },
                OpenGuildHallDialog);
        }

        void OpenGuildHallDialog()
        {
            var d = new Dialog { title = "Lyra  -  Guardiã das Guildas", color = C("8ad0ff") };
            d.text = "Aqui, aos pés da Torre de Oru, nascem as guildas de Himmelstor.\nFundar uma custa " + GuildCost +
                     " de ouro: escolha nome, sigla, brasão e cores, e convide seus companheiros.";
            d.Add("Abrir guildas", () => { dialog = null; showSocial = true; socialTab = 2; });
            d.Add("Fechar", Close);
            dialog = d;
        }

        // ------------------------------------------------------------ imperial castle
        /// <summary>The emperor's castle: a walled court with four corner towers, a keep and a gate facing the city centre.</summary>
        void BuildImperialCastle()
        {
            kOrigin = CastlePos;
            Color stone = C("f2ece0"), stoneS = C("e2dacb"), gold = C("d9b75a"), roof = C("3d6fb5");
            const float half = 26f, wallH = 8f;
            K(0f, 0f, 0f, half * 2f + 4f, 0.2f, half * 2f + 4f, stoneS, true);
            // curtain walls; the gate is on the +x side, toward the city centre
            for (int s = -1; s <= 1; s += 2)
            {
                K(0f, 0.2f, s * half, half * 2f, wallH, 1.6f, stone, true);
                K(s * half, 0.2f, 0f, 1.6f, wallH, half * 2f, stone, true);
                for (float c = -half + 1f; c < half; c += 2.4f)
                {
                    K(c, wallH + 0.2f, s * half, 1f, 1f, 1.8f, stoneS, false);
                    if (s < 0 || Mathf.Abs(c) > 4f) K(s * half, wallH + 0.2f, c, 1.8f, 1f, 1f, stoneS, false);
                }
            }
            // gate: a dark passage in the east wall under a golden lintel
            K(half, 0.2f, 0f, 1.8f, 5.5f, 6f, C("2a2433"), false);
            K(half + 0.2f, 5.7f, 0f, 2f, 0.6f, 7f, gold, false);
            // corner towers with blue spires
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    float tx = sx * half, tz = sz * half;
                    K(tx, 0.2f, tz, 5f, wallH + 5f, 5f, stone, true);
                    K(tx, wallH + 5.2f, tz, 5.6f, 0.5f, 5.6f, gold, false);
                    for (int i = 0; i < 4; i++) K(tx, wallH + 5.7f + i * 1.2f, tz, 4.4f - i * 1.1f, 1.2f, 4.4f - i * 1.1f, roof, false);
                    AddNightLight(kOrigin + new Vector3(tx, wallH + 6f, tz), C("ffe0a0"), 14f, 1.1f);
                }
            // keep at the back of the court
            K(-10f, 0.2f, 0f, 18f, 16f, 22f, stone, true);
            K(-10f, 16.2f, 0f, 19f, 0.6f, 23f, gold, false);
            for (int i = 0; i < 5; i++) K(-10f, 16.8f + i * 1.4f, 0f, 16f - i * 3f, 1.4f, 20f - i * 3.6f, roof, false);
            K(-10f, 23.8f, 0f, 0.5f, 4f, 0.5f, gold, false);
            K(-10f, 27.8f, 0f, 0.9f, 0.9f, 0.9f, C("63e6ff"), false, true);
            // banners on the keep's front and a carpet from the gate
            for (int s = -1; s <= 1; s += 2)
                K(-0.9f, 7f, s * 6f, 0.1f, 6f, 2.4f, C("c0453c"), false);
            K(8f, 0.22f, 0f, 34f, 0.04f, 3f, C("a8322f"), false);
            AddNightLight(kOrigin + new Vector3(2f, 6f, 0f), C("ffd890"), 22f, 1.3f);
        }

        // ------------------------------------------------------------ cathedral art and effects
        // Stained-glass designs, one string per row: y gold, r red, g green, o brown, p purple,
        // w white, s skin, c cyan, b deep blue; any other letter is the blue background.
        static readonly string[][] GlassArt =
        {
            new[] { "xxyyyxx", "xywwwyx", "xyssyyx", "xxsssxx", "xwwwwwx", "wwwrwww", "xwwrwwx", "xwwrwwx", "xwwwwwx", "xwwwwwx", "xrrxrrx", "xxxxxxx" },
            new[] { "xxxgxxx", "xxgggxx", "xgggggx", "ggggggg", "xgggggx", "ggggggg", "xxxoxxx", "xxxoxxx", "xxxoxxx", "xxoooxx", "gggoggg", "ggggggg" },
            new[] { "xxxyxxx", "xyxyxyx", "xxyyyxx", "yyyyyyy", "xxyyyxx", "xyxyxyx", "xxxyxxx", "ccccccc", "xcxcxcx", "ccccccc", "bbbbbbb", "bbbbbbb" },
            new[] { "xxxwxxx", "xxwwwxx", "wwwwwww", "xwwwwwx", "xxwwwxx", "xxwxwxx", "xxxxxxx", "xxxpxxx", "xxpppxx", "xpppppx", "ppppppp", "xxxxxxx" },
            new[] { "xxxcxxx", "xxcccxx", "xcccccx", "cccyccc", "xcccccx", "xxcccxx", "xxxcxxx", "xxxgxxx", "xxggxxx", "xxxggxx", "xxxgxxx", "xxgggxx" },
        };

        /// <summary>Cathedral daylight: the warm sun-beam sprites and lights follow the day, coloured motes drift down the window beams.</summary>
        void UpdateCathedralFx(Vector3 pp)
        {
            if (cathSunRoot == null) return;
            bool near = (pp - CathedralPos).sqrMagnitude < 90f * 90f;
            if (cathSunRoot.activeSelf != near) cathSunRoot.SetActive(near);
            if (!near) return;
            float day = Background.I != null ? 1f - Background.I.Night : 1f;
            if (cathLights != null)
                for (int i = 0; i < cathLights.Length; i++)
                    if (cathLights[i] != null) cathLights[i].intensity = (i == 0 ? 1.4f : 1.1f) * (0.35f + 0.65f * day);
            if (cathBeams.Count == 0 || Random.value > 0.3f * day) return;
            using (NetSync.Local())
            {
                var b = cathBeams[Random.Range(0, cathBeams.Count)];
                var art = GlassArt[(int)b.w % GlassArt.Length];
                Color c = GlassCol(art[Random.Range(0, art.Length)][3], 0, 0);
                Vector3 at = CathedralPos + new Vector3(b.x + Random.Range(-1f, 1f), Random.Range(2f, 9f), b.z * 0.8f);
                Fx.Mote(at, new Vector3(0f, -0.15f, -Mathf.Sign(b.z) * 0.3f), c, new Color(c.r, c.g, c.b, 0f), 0.08f, 3f, 0f);
            }
        }

        // ------------------------------------------------------------ celestial tower effects
        /// <summary>The tower's library: the magic book breathes open and closed, books circle the hall and runes stream from them into the book.</summary>
        void UpdateTowerFx(Vector3 pp)
        {
            bool near = (pp - TowerPos).sqrMagnitude < 70f * 70f;
            float dt = Time.deltaTime, t = Time.time;
            if (near)
            {
                bookOpen = Mathf.MoveTowards(bookOpen, (pp - TowerPos).sqrMagnitude < 20f * 20f ? 1f : 0.3f, dt);
                float open = 10f + bookOpen * 70f + Mathf.Sin(t * 1.5f) * 4f;
                if (bookCoverL != null) bookCoverL.localRotation = Quaternion.Euler(0, 0, 90f - open);
                if (bookCoverR != null) bookCoverR.localRotation = Quaternion.Euler(0, 0, open - 90f);
                if (towerBook != null) towerBook.position = TowerPos + new Vector3(0f, 3.4f + Mathf.Sin(t * 1.2f) * 0.15f, 0f);
                for (int i = 0; i < flyBooks.Count; i++)
                {
                    var pv = flyBookPivots[i];
                    float ang = pv.x + t * 0.25f * (i % 2 == 0 ? 1f : -1f);
                    var fb = flyBooks[i];
                    fb.position = TowerPos + new Vector3(Mathf.Cos(ang) * pv.y, 4.5f + i % 5 * 2.4f + Mathf.Sin(t + i) * 0.4f, Mathf.Sin(ang) * pv.y);
                    fb.rotation = Quaternion.Euler(0f, -ang * Mathf.Rad2Deg, 0f);
                    float flap = 20f + Mathf.Sin(t * 6f + i) * 18f;
                    flyBookCovers[i][0].localRotation = Quaternion.Euler(0, 0, flap);
                    flyBookCovers[i][1].localRotation = Quaternion.Euler(0, 0, -flap);
                }
                glyphSpawn -= dt;
                if (glyphSpawn <= 0f && flyBooks.Count > 0 && bookHolder != null)
                {
                    glyphSpawn = 0.25f;
                    var from = flyBooks[Random.Range(0, flyBooks.Count)].position;
                    SpawnGlyph(from, bookHolder.position + Vector3.up * 0.3f, Random.Range(1.2f, 2f),
                        Random.value < 0.5f ? C("63e6ff") : C("ffe680"));
                }
            }
            // runes in flight: an arc from the book they left to the magic book, fading at both ends
            foreach (var g in glyphs)
            {
                if (!g.sr.gameObject.activeSelf) continue;
                g.t += dt / g.dur;
                if (g.t >= 1f || !near) { g.sr.gameObject.SetActive(false); continue; }
                Vector3 p = Vector3.Lerp(g.from, g.to, g.t) + Vector3.up * Mathf.Sin(g.t * Mathf.PI) * g.arc;
                g.sr.transform.position = p;
                var mainCam = Camera.main;
                if (mainCam != null) g.sr.transform.rotation = mainCam.transform.rotation;
                g.sr.color = new Color(g.c.r, g.c.g, g.c.b, Mathf.Sin(g.t * Mathf.PI));
            }
        }

        // ------------------------------------------------------------ sky decor: planets and the sky serpent
        /// <summary>Planets on the far sky dome around the city and the great serpent that circles it.</summary>
        void BuildSkyDecor()
        {
            skyDecor = new GameObject("CeuDecor").transform;
            skyDecor.SetParent(skyRoot, false);
            skyDecor.localPosition = new Vector3(0f, SkyY, 0f);
            AddPlanet(30f, 24f, 60f, 0, "e8b070", "c86a3a", "ffd890", true);
            AddPlanet(130f, 38f, 34f, 1, "8ad0ff", "3d6fb5", "bff6ff");
            AddPlanet(215f, 16f, 46f, 2, "b88aff", "6a4ab8", "e0c8ff", true);
            AddPlanet(300f, 52f, 22f, 1, "f4f0ff", "b0acc4", "ffffff");
            // the serpent: a chain of segments with two wings near the head
            serpentSegs.Clear();
            serpentRoot = VoxelFactory.Pivot(skyDecor, Vector3.zero, "Serpente");
            for (int i = 0; i < 24; i++)
            {
                float s = i == 0 ? 3.2f : Mathf.Lerp(2.6f, 0.8f, i / 23f);
                var seg = VoxelFactory.Pivot(serpentRoot, Vector3.zero, "Seg");
                VoxelFactory.Cube(seg, Vector3.zero, Vector3.one * s, C(i % 2 == 0 ? "f8f4ec" : "d9b75a"), false, false, false, "v");
                if (i == 0) VoxelFactory.Cube(seg, new Vector3(0f, 0.6f, 1.5f), new Vector3(0.5f, 0.5f, 0.5f), C("63e6ff"), true, false, false, "v");
                serpentSegs.Add(seg);
            }
            serpentWingL = VoxelFactory.Pivot(serpentSegs[2], Vector3.zero, "AsaE");
            serpentWingR = VoxelFactory.Pivot(serpentSegs[2], Vector3.zero, "AsaD");
            VoxelFactory.Cube(serpentWingL, new Vector3(-3f, 0f, 0f), new Vector3(6f, 0.2f, 2.4f), C("f8f4ec"), false, false, false, "v");
            VoxelFactory.Cube(serpentWingR, new Vector3(3f, 0f, 0f), new Vector3(6f, 0.2f, 2.4f), C("f8f4ec"), false, false, false, "v");
        }

        /// <summary>The serpent winds around the city beyond its edge; the planets fade with the daylight.</summary>
        void UpdateSkyDecor()
        {
            if (skyDecor == null) return;
            float t = Time.time;
            for (int i = 0; i < serpentSegs.Count; i++)
            {
                float a = t * 0.04f - i * 0.018f;
                var p = new Vector3(Mathf.Cos(a) * SerpentR, 30f + Mathf.Sin(a * 5f) * 8f, Mathf.Sin(a) * SerpentR);
                var n = new Vector3(Mathf.Cos(a - 0.01f) * SerpentR, 30f + Mathf.Sin((a - 0.01f) * 5f) * 8f, Mathf.Sin(a - 0.01f) * SerpentR);
                serpentSegs[i].localPosition = p;
                serpentSegs[i].localRotation = Quaternion.LookRotation(p - n);
            }
            float flap = Mathf.Sin(t * 2f) * 30f;
            if (serpentWingL != null) serpentWingL.localRotation = Quaternion.Euler(0, 0, flap);
            if (serpentWingR != null) serpentWingR.localRotation = Quaternion.Euler(0, 0, -flap);
            float fade = Background.I != null ? Mathf.Lerp(0.35f, 1f, Background.I.Night) : 1f;
            if (Mathf.Abs(fade - skyFadeLast) < 0.01f) return;
            skyFadeLast = fade;
            foreach (var sr in planetSprites)
                if (sr != null) sr.color = new Color(1f, 1f, 1f, fade);
        }

        // ------------------------------------------------------------ sprites and materials made in code
        /// <summary>Shared soft round glow (white, alpha falling off from the centre).</summary>
        static Sprite HaloSprite()
        {
            if (haloSprite != null) return haloSprite;
            const int n = 32;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float d = new Vector2(x + 0.5f - n / 2f, y + 0.5f - n / 2f).magnitude / (n / 2f);
                    float a = Mathf.Clamp01(1f - d);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a * a));
                }
            t.Apply();
            haloSprite = Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
            return haloSprite;
        }

        /// <summary>Shared additive sprite material for glows, beams, comets and runes; null when the shader is missing.</summary>
        static Material PoolMat()
        {
            if (poolMat != null) return poolMat;
            Shader sh = Shader.Find("Sprites/Default");
            if (sh == null) return null;
            poolMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
            return poolMat;
        }

        /// <summary>A planet disc: style 0 banded, 1 cratered, 2 swirled; a, b its two colours, a glow rim, and an optional ring.</summary>
        static Sprite PlanetSprite(int style, Color a, Color b, Color glow, bool ring)
        {
            const int n = 64;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            float r = ring ? 0.62f : 0.9f;
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float u = (x + 0.5f) / n * 2f - 1f, v = (y + 0.5f) / n * 2f - 1f;
                    float d = Mathf.Sqrt(u * u + v * v) / r;
                    Color c = Color.clear;
                    if (d < 1f)
                    {
                        float k = style == 0 ? Mathf.Sin(v * 9f) * 0.5f + 0.5f
                                : style == 1 ? Mathf.PerlinNoise(u * 4f + 3f, v * 4f + 7f)
                                : Mathf.Sin(Mathf.Atan2(v, u) * 3f + d * 6f) * 0.5f + 0.5f;
                        c = Color.Lerp(a, b, k) * Mathf.Lerp(1f, 0.55f, Mathf.Clamp01((u + v) * 0.5f + 0.3f));
                        c.a = 1f;
                    }
                    else if (d < 1.15f)
                        c = new Color(glow.r, glow.g, glow.b, (1.15f - d) / 0.15f * 0.6f);
                    if (ring)
                    {
                        float ry = v * 3.2f, rd = Mathf.Sqrt(u * u + ry * ry);
                        bool front = v < 0f || d >= 1f;
                        if (rd > 0.75f && rd < 0.98f && front) c = Color.Lerp(c, new Color(b.r, b.g, b.b, 1f), 0.8f);
                    }
                    t.SetPixel(x, y, c);
                }
            t.Apply();
            return Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
        }
    }
}
