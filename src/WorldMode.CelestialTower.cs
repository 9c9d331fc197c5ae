/*
 * Runs the celestial tower: the elder's ascension menus, the procedural building of the tower and
 * its animated props, and a pooled rune-glyph sprite effect. The menu methods read and change
 * Save, call ApplyStats(false) and then WorldSave.Save() after each change, and show a freshly
 * built Dialog by assigning it to the dialog field (null closes it). BuildCelestialTower places
 * boxes through K and RingBoxes around TowerPos and keeps references to the book, crystal and
 * flying books in fields. GlyphSprites builds its sprites once, and SpawnGlyph reuses inactive
 * pooled renderers before it creates new ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Ascensão (limite depois do nível 50)
        // ------------------------------------------------------------------

        void OpenElderDialog()
        {
            // FixAscSave runs before any ascension field is read, here and in OpenAscStats.
            FixAscSave();
            Dialog d = new Dialog { title = "Ancião Elarion  -  Torre Celestial", color = AscCol };
            // The weapon index is clamped to 0..17 because it is used both as a bit position in
            // ascWeapons and as an index into WeaponRegistry.Names; a stored weapon of 20 is
            // treated as 17.
            int w = Mathf.Clamp(Save.weapon, 0, 17);
            bool hasAsc = Save.level >= 50;
            // Each weapon owns one bit of ascWeapons, which records that its ascension skill was
            // bought; weapon 3 is bit 1 << 3 = 8.
            bool weaponDone = (Save.ascWeapons & (1 << w)) != 0;
            if (!hasAsc)
            {
                d.text = "Bem-vindo à Torre Celestial, jovem. Este livro guarda o caminho da Ascensão: quando sua alma "
                    + "alcançar o nível 50, toda experiência passará a fortalecê-la além dos "
                    + "limites mortais. Volte quando chegar lá.";
            }
            else
            {
                // The XP part appears only while ascLevel is below AscMax; at the cap it is
                // replaced by the summit label.
                d.text = "Ascensão " + Save.ascLevel + " / " + AscMax + (Save.ascLevel < AscMax ? "   •   XP " + Save.ascXp + " / " + AscNeed : "   •   no auge")
                    + "\nPontos celestiais livres: " + Save.ascPoints
                    + "\nArma em mãos: " + WeaponRegistry.Names[w] + (weaponDone ? "  (ascendida: " + WeaponKit.Ascension(w).name + ")" : "  (ainda não ascendida)");
            }
            if (hasAsc)
            {
                d.Add("Fortalecer a alma (pontos celestiais)", OpenAscStats);
            }
            // This option shows whenever the held weapon's bit is unset, even below level 50;
            // AscendWeapon does the real checks on weapon level and gold.
            if (!weaponDone)
            {
                // The lambda captures the local w, so the weapon acted on is the one held when the
                // dialog opened, not one switched to later.
                d.Add("Habilidade de Ascensão: " + WeaponRegistry.Names[w] + "  (" + AscWeaponGold + " ouro)", () => AscendWeapon(w));
            }
            if (!Save.swordArt) d.Add("Arte da Espada Voadora  (" + SwordArtGold + " ouro)", BuySwordArt);
            // The info dialog is built only when chosen; its back button rebuilds the elder
            // dialog, so the text reflects the current save.
            d.Add("O que é a Ascensão?", () =>
            {
                Dialog info = new Dialog { title = "Ascensão", color = AscCol };
                info.text = "• Quando uma arma chega ao nível " + AscMax + " ela ASCENDE (ex.: Espadão - Ascensão). Aí eu ensino a habilidade de Ascensão dela."
                    + "\n• Depois do nível 50 do personagem, o XP vira XP de Ascensão (até " + AscMax + ")."
                    + "\n• Cada nível de Ascensão dá 1 ponto celestial: dano, vida, crítico, velocidade de ataque, recarga e defesa (até " + AscStatCap + " em cada)."
                    + "\n• Ascender uma arma libera uma habilidade nova e poderosa dela, com borda dourada: escolha em Q ou E no painel de habilidades (K).";
                info.Add("Voltar", OpenElderDialog);
                dialog = info;
            });
            d.Add("Até logo", Close);
            dialog = d;
        }

        /// <summary>
        /// Requires level 50, then sets the flag, saves and closes the dialog. The visual effects
        /// need a player, but the sounds and banner play either way.
        /// </summary>
        void LearnSwordArt()
        {
            if (Save.level < 50)
            {
                Toast("Ainda não", "a Espada Voadora libera no nível " + 50, C("5cb8ff"));
                return;
            }
            Save.swordArt = true;
            WorldSave.Save();
            dialog = null;
            if (player != null)
            {
                Vector3 p = player.transform.position;
                Fx.Pillar(p, C("8fe0ff"), 24, 2, 1.3f);
                Fx.Ring(p, 0.4f, C("3ab8ff"), 60, 12, 0.25f, 0.3f, 0.9f);
            }
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f); Sfx.Play(Snd.Victory, 0.8f, 1);
            Fx.Banner("ARTE DA ESPADA VOADORA", "aperte - para voar  •  personalize em Companheiros (P) > Espada Voadora", C("8fe0ff"), 3.4f);
        }

        /// <summary>
        /// Shows one row per stat, each spending a single celestial point, plus a free respec and a
        /// way back to the elder.
        /// </summary>
        void OpenAscStats()
        {
            FixAscSave();
            Dialog d = new Dialog { title = "Pontos celestiais: " + Save.ascPoints, color = AscCol };
            d.text = "Cada ponto é permanente e vale para todas as armas.";
            for (int i = 0; i < 6; i++)
            {
                // The copy j is needed because every lambda would otherwise capture the shared
                // loop variable i, which is 6 once the loop ends and would index past the six
                // stats.
                int j = i;
                d.Add(AscStatNames[i] + "  " + Save.ascSpent[i] + "/" + AscStatCap + "   (" + AscStatDesc[i] + ")", () =>
                {
                    // Points are checked before the cap; with 2 points and ascSpent[j] already at
                    // AscStatCap, the second toast shows and nothing changes.
                    if (Save.ascPoints <= 0) { Toast("Sem pontos celestiais", "suba de Ascensão depois do nível máximo", C("ff8a5c")); return; }
                    if (Save.ascSpent[j] >= AscStatCap) { Toast("No máximo", AscStatNames[j] + " já está em " + AscStatCap, C("ff8a5c")); return; }
                    Save.ascSpent[j]++; Save.ascPoints--;
                    // Stats are recomputed from the new spend before the save, so the change takes
                    // effect at once.
                    ApplyStats(false);
                    if (player != null)
                        using (NetSync.Local())
                            Fx.Burst(player.transform.position + Vector3.up, AscCol, 14, 4, 0.12f, 0.6f);
                    Sfx.Play(Snd.Coin, 0.6f, 1.3f);
                    WorldSave.Save();
                    // Reopening rebuilds the menu so the title's point count and each row's
                    // counter show the new values.
                    OpenAscStats();
                });
            }
            d.Add("Redistribuir os pontos (grátis)", () =>
            {
                // Every spent point returns to ascPoints, so the total is kept; 3 free points with
                // spends {2,0,1,0,0,4} become 10 free points and all zeros.
                for (int i = 0; i < 6; i++) { Save.ascPoints += Save.ascSpent[i]; Save.ascSpent[i] = 0; }
                ApplyStats(false); WorldSave.Save(); OpenAscStats();
            });
            d.Add("Voltar", OpenElderDialog);
            dialog = d;
        }

        /// <summary>
        /// Two gates, each of which on failure shows a toast and reopens the elder dialog; on
        /// success it takes the gold, sets the weapon's bit, reapplies stats, saves and plays the
        /// effects.
        /// </summary>
        void AscendWeapon(int w)
        {
            // IsAscended is a separate check from the ascWeapons bit: per the toast, it stands for
            // the weapon having reached level AscMax, while the bit marks the skill as bought.
            if (!Save.IsAscended(w)) { Toast("Ainda não", WeaponRegistry.Names[w] + " precisa chegar ao nível " + AscMax + " (Ascensão)", C("ff8a5c")); OpenElderDialog(); return; }
            if (Save.gold < AscWeaponGold) { Toast("Ouro insuficiente", "precisa de " + AscWeaponGold + " de ouro", C("ff8a5c")); OpenElderDialog(); return; }
            Save.gold -= AscWeaponGold;
            // OR sets only this weapon's bit and leaves the bits of the other weapons as they
            // were.
            Save.ascWeapons |= 1 << w;
            ApplyStats(false);
            WorldSave.Save();
            dialog = null;
            if (player != null)
            {
                Vector3 p = player.transform.position;
                Fx.Pillar(p, AscCol, 22, 2.2f, 1.4f);
                Fx.Ring(p, 0.4f, AscCol, 60, 12, 0.25f, 0.3f, 0.9f);
                // The extra pillar on the book appears only when the tower has been built and
                // towerBook is set.
                if (towerBook != null) Fx.Pillar(towerBook.position, C("ffffff"), 30, 1.2f, 1.2f);
            }
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f); Sfx.Play(Snd.Victory, 0.8f, 1);
            Fx.Banner(WeaponRegistry.Names[w].ToUpperInvariant() + " ASCENDIDA!", "nova habilidade: " + WeaponKit.Ascension(w).name + "  (escolha em K)", AscCol, 3f);
        }


        /// <summary>
        /// Builds the whole tower in one pass. It goes from the plaza and walls through the
        /// interior, stair, shelves, altar and elder, then the upper storeys and roof, and ends
        /// with the animated book, flying books and crystal. The three flying-book lists are
        /// cleared first so a rebuild does not keep stale entries.
        /// </summary>
        void BuildCelestialTower()
        {
            // Box calls below give offsets such as (0, 0, 0) for the plaza centre, while
            // world-space calls like MakeNpc and AddNightLight add TowerPos or tx/tz themselves.
            kOrigin = TowerPos;
            flyBooks.Clear(); flyBookPivots.Clear(); flyBookCovers.Clear();
            Color stone = C("f6f2ea"), dark = C(""), shade = C(""), gold = C("d9b75a"), sky = C("8ad0ff");
            float tx = TowerPos.x, tz = TowerPos.z;
            // the door faces back toward the world's origin
            float doorDeg = Mathf.Atan2(-tz, -tx) * Mathf.Rad2Deg;

            // -------- plaza and outer wall --------
            K(0, 0, 0, 50, 0.12f, 50, dark, true, false);
            K(0, 0, 0, 44, 0.25f, 44, stone, true, false);
            // Calls with no opening pass -999f and 0 as the last angles; the wall ring on the next
            // line passes doorDeg and 9 instead, leaving a gap at the door.
            RingBoxes(tx, tz, 24, 96, 1.4f, 0.12f, 0.15f, C("cfc8ba"), false, false, -999f, 0, null);
            RingBoxes(tx, tz, 14, 96, 1.6f, 0.25f, 24, stone, true, false, doorDeg, 9, null);
            // There are 12 columns at 15°, 45° and so on. Those within 16° of the door are
            // skipped, and with them their windows; with doorDeg 180 the columns at 165° and 195°
            // both fall 15° away and are dropped.
            for (int i = 0; i < 12; i++)
            {
                float deg = i * 30f + 15f;
                if (Mathf.Abs(Mathf.DeltaAngle(deg, doorDeg)) < 16f) continue;
                float rad = deg * Mathf.Deg2Rad;
                Vector2 at = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
                // Shaft from 0.25 up 24 units, a collar at its foot, and a gold cap at 23.2 that
                // ends at 24.0.
                K(at.x * 15, 0.25f, at.y * 15, 1.6f, 24, 1.6f, dark, true, false);
                K(at.x * 15, 0.25f, at.y * 15, 2.1f, 1, 2.1f, shade, false, false);
                K(at.x * 15, 23.2f, at.y * 15, 2.1f, 0.8f, 2.1f, gold, false, false);
                // a tall window between this column and the next
                float winDeg = deg + 15f;
                if (Mathf.Abs(Mathf.DeltaAngle(winDeg, doorDeg)) < 14f) continue;
                float winRad = winDeg * Mathf.Deg2Rad;
                // Eight panes from y 3 to 18.4 sit at radius 14.05, just past the wall radius of
                // 14. Their colour moves from sky toward the second colour by j/8, so the top pane
                // reaches 7/8 of the way.
                for (int j = 0; j < 8; j++)
                    K(Mathf.Cos(winRad) * 14.05f, 3 + j * 2.2f, Mathf.Sin(winRad) * 14.05f, 1.4f, 2, 1.4f, Color.Lerp(sky, C(""), j / 8f), false, true);
            }

            // -------- doorway --------
            float doorRad = doorDeg * Mathf.Deg2Rad;
            // fwd points from the centre toward the door, and side is fwd turned 90°, so paired
            // pieces go at ±side.
            Vector2 fwd = new Vector2(Mathf.Cos(doorRad), Mathf.Sin(doorRad));
            Vector2 side = new Vector2(-fwd.y, fwd.x);
            foreach (int s in new[] { -1, 1 })
            {
                // The posts are 14.8 out and 3.2 to each side, which leaves 6.4 units between
                // them.
                Vector2 p = fwd * 14.8f + side * 3.2f * s;
                K(p.x, 0.25f, p.y, 1.6f, 9, 1.6f, dark, true, false);
                K(p.x, 9.25f, p.y, 1.9f, 0.5f, 1.9f, gold, false, false);
            }
            // The lintel blocks rise toward the middle: j = 0 sits at 9.4 + 3 × 0.4 = 10.6 and is
            // gold, while j = ±3 sits at 9.4.
            for (int j = -3; j <= 3; j++)
            {
                Vector2 p = fwd * 14.9f + side * j * 1.05f;
                K(p.x, 9.4f + (3 - Mathf.Abs(j)) * 0.4f, p.y, 1.3f, 0.6f, 1.3f, j == 0 ? gold : shade, false, false);
            }

            // -------- floor inlays and the central dais --------
            K(0, 0.25f, 0, 27, 0.03f, 27, C("efe9dc"), false, false);
            // Two inlay rings at radius 7.5 and 5, with 12 gold studs at their midpoint of 6.25.
            RingBoxes(tx, tz, 7.5f, 56, 0.5f, 0.28f, 0.03f, C("63e6ff"), false, true, -999f, 0, null);
            RingBoxes(tx, tz, 5, 40, 0.4f, 0.28f, 0.03f, C(""), false, true, -999f, 0, null);
            for (int i = 0; i < 12; i++)
            {
                float rad = i * 30f * Mathf.Deg2Rad;
                K(Mathf.Cos(rad) * 6.25f, 0.28f, Mathf.Sin(rad) * 6.25f, 0.4f, 0.03f, 0.4f, C("ffe680"), false, true);
            }
            // Each dais layer starts where the one below ends: 0.25 + 0.45 = 0.7, then + 0.35 =
            // 1.05, then + 1.3 = 2.35.
            K(0, 0.25f, 0, 3.6f, 0.45f, 3.6f, shade, true, false);
            K(0, 0.7f, 0, 2.8f, 0.35f, 2.8f, dark, true, false);
            K(0, 1.05f, 0, 1, 1.3f, 1, stone, true, false);
            K(0, 2.35f, 0, 1.8f, 0.22f, 1.4f, gold, true, false);

            // -------- spiral stair up to the gallery --------
            const int steps = 28;
            // The stair begins 35° round from the door and makes exactly one full turn of 28
            // steps, about 12.86° each.
            float stairDeg = doorDeg + 35f;
            for (int i = 0; i < steps; i++)
            {
                float rad = (stairDeg + i * 360f / steps) * Mathf.Deg2Rad;
                // Step i tops out at 0.25 + (i + 1) × 0.4375, so the first step reaches 0.6875 and
                // the last reaches 12.5.
                float y = 0.25f + (i + 1) * 12.25f / steps;
                // Each slab starts 0.45 below y so its top face sits at y; colours alternate, and
                // a gold baluster stands at the inner radius of 9.45.
                K(Mathf.Cos(rad) * 10.8f, y - 0.45f, Mathf.Sin(rad) * 10.8f, 2.6f, 0.45f, 2.6f, i % 2 == 0 ? dark : stone, true, false);
                K(Mathf.Cos(rad) * 9.45f, y, Mathf.Sin(rad) * 9.45f, 0.18f, 1, 0.18f, gold, false, false);
            }
            // Both gallery rings leave an opening of width 48 centred on stairDeg - 50, the same
            // centre the gallery shelves avoid below.
            RingBoxes(tx, tz, 11.8f, 84, 3.4f, 12.05f, 0.45f, dark, true, false, stairDeg - 50f, 48, null);
            RingBoxes(tx, tz, 9.9f, 84, 0.25f, 12.5f, 1, gold, false, false, stairDeg - 50f, 48, null);

            // -------- bookshelves, ground floor and gallery --------
            for (int i = 0; i < 16; i++)
            {
                // There are 16 shelves at 22.5° steps. Ground-floor ones are skipped within 26° of
                // the door, and gallery ones appear only more than 52° from the gallery opening's
                // centre.
                float deg = i * 22.5f + 11.25f;
                float rad = deg * Mathf.Deg2Rad;
                Vector2 p = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * 13.1f;
                if (!(Mathf.Abs(Mathf.DeltaAngle(deg, doorDeg)) < 26f))
                {
                    K(p.x, 0.25f, p.y, 1.6f, 3.4f, 1.6f, C(""), true, false);
                    for (int j = 0; j < 3; j++)
                        K(p.x, 0.9f + j * 0.95f, p.y, 1.7f, 0.5f, 1.7f, C(j == 0 ? "a8322f" : j == 1 ? "3d6fb5" : "2f8a5a"), false, false);
                }
                if (Mathf.Abs(Mathf.DeltaAngle(deg, stairDeg - 50f)) > 52f)
                {
                    K(p.x, 12.5f, p.y, 1.6f, 3.6f, 1.6f, C(""), false, false);
                    for (int j = 0; j < 3; j++)
                        K(p.x, 13.1f + j * 1f, p.y, 1.7f, 0.55f, 1.7f, C(j == 0 ? "8a4ad8" : j == 1 ? "d9b75a" : "3a8a7a"), false, false);
                }
            }

            // -------- the elder's altar --------
            Vector2 altar = fwd * 6.5f;
            K(altar.x, 0.25f, altar.y, 3.4f, 0.5f, 3.4f, shade, true, false);
            K(altar.x, 0.75f, altar.y, 2.8f, 0.5f, 2.8f, dark, true, false);
            K(altar.x, 1.25f, altar.y, 2.4f, 0.25f, 2.4f, gold, true, false);
            foreach (int s in new[] { -1, 1 })
            {
                Vector2 p = altar + side * 1.6f * s;
                K(p.x, 1.5f, p.y, 0.25f, 2.2f, 0.25f, gold, false, false);
                K(p.x, 3.7f, p.y, 0.45f, 0.45f, 0.45f, C(""), false, true);
            }
            Npc elder = MakeNpc("Ancião Elarion", "Ascensão", TowerPos + new Vector3(altar.x, 1.5f, altar.y), new CharacterLook
            {
                gender = 0, hairStyle = 1, skin = 1, eyeStyle = 1, outfitStyle = 14, accessory = 0,
                hairO = C(""), outfitO = C(""), accentO = C("ffe680"), eyeO = C("")
            }, OpenElderDialog);
            // MakeNpc can return null, so the rotation is applied only when an elder was made.
            if (elder != null) elder.transform.rotation = Quaternion.LookRotation(new Vector3(fwd.x, 0, fwd.y));
            AddNightLight(TowerPos + new Vector3(0, 9, 0), C("bfe8ff"), 22, 1.3f);

            // -------- lanterns outside the door --------
            foreach (int s in new[] { -1, 1 })
            {
                Vector2 p = fwd * 20f + side * 7f * s;
                K(p.x, 0, p.y, 0.4f, 4, 0.4f, gold, true, false);
                K(p.x, 4, p.y, 0.7f, 0.7f, 0.7f, C(""), false, true);
                // AddNightLight takes a world position, so tx, tz and SkyY are added by hand; 4.2
                // falls inside the lantern cube that spans 4 to 4.7.
                AddNightLight(new Vector3(tx + p.x, SkyY + 4.2f, tz + p.y), C(""), 11, 1.1f);
            }

            // -------- upper storeys, belfry and roof (collected as canopy) --------
            canopyTarget = new List<WorldGen.Box>();
            canopyLists.Add(canopyTarget);
            // The upper floor at 24.25 sits just above the column caps, which end at 24.0.
            K(0, 24.25f, 0, 31, 1, 31, shade, false, false);
            RingBoxes(tx, tz, 14.6f, 72, 0.9f, 25.25f, 0.6f, gold, false, false, -999f, 0, null);
            RingBoxes(tx, tz, 11, 72, 1.6f, 25.25f, 28, stone, false, false, -999f, 0, null);
            for (int i = 0; i < 10; i++)
            {
                float rad = (i * 36f + 18f) * Mathf.Deg2Rad;
                for (int j = 0; j < 4; j++)
                    K(Mathf.Cos(rad) * 11.05f, 28 + j * 6.2f, Mathf.Sin(rad) * 11.05f, 1.2f, 4, 1.2f, sky, false, true);
                // Ribs are offset by 0.31 rad, about 17.8°, which is nearly halfway between
                // windows spaced 36° apart.
                K(Mathf.Cos(rad - 0.31f) * 11.6f, 25.25f, Mathf.Sin(rad - 0.31f) * 11.6f, 1.1f, 28, 1.1f, dark, false, false);
            }
            // Three bands at 32.25, 39.25 and 46.25 along the storey wall, which runs from 25.25
            // to 53.25.
            for (int i = 1; i < 4; i++)
                RingBoxes(tx, tz, 11.4f, 72, 0.6f, 25.25f + i * 7f, 0.4f, shade, false, false, -999f, 0, null);
            // The belfry floor sits at 53.25, the top of the 28-unit storey wall that starts at
            // 25.25.
            float belfry = 53.25f;
            K(0, belfry, 0, 28, 0.8f, 28, shade, false, false);
            RingBoxes(tx, tz, 13.6f, 96, 0.45f, belfry + 0.8f, 1.2f, gold, false, false, -999f, 0, null);
            RingBoxes(tx, tz, 8, 56, 1.4f, belfry + 0.8f, 18, stone, false, false, -999f, 0, null);
            for (int i = 0; i < 8; i++)
            {
                float rad = i * 45f * Mathf.Deg2Rad;
                K(Mathf.Cos(rad) * 8.05f, belfry + 4, Mathf.Sin(rad) * 8.05f, 1.1f, 9, 1.1f, C(""), false, true);
                K(Mathf.Cos(rad) * 12.6f, belfry + 0.8f, Mathf.Sin(rad) * 12.6f, 0.8f, 4.5f, 0.8f, dark, false, false);
                K(Mathf.Cos(rad) * 12.6f, belfry + 5.3f, Mathf.Sin(rad) * 12.6f, 0.4f, 1.6f, 0.4f, gold, false, false);
            }
            // roof = 53.25 + 0.8 + 18 = 72.05, the top of the belfry wall.
            float roof = belfry + 0.8f + 18f;
            RingBoxes(tx, tz, 8.5f, 56, 0.7f, roof, 0.6f, gold, false, false, -999f, 0, null);
            // Eight tiers shrink from 18 wide by 2.1 each, down to 3.3; the spire starts at roof +
            // 9.4, just above the last tier's top at roof + 0.6 + 8 × 1.1.
            for (int i = 0; i < 8; i++)
                K(0, roof + 0.6f + i * 1.1f, 0, 18 - i * 2.1f, 1.1f, 18 - i * 2.1f, i % 2 == 0 ? C("") : gold, false, false);
            K(0, roof + 9.4f, 0, 0.7f, 4, 0.7f, gold, false, false);
            canopyTarget = null;

            // -------- the magic book over the dais --------
            bookHolder = VoxelFactory.Pivot(skyRoot, TowerPos + new Vector3(0, 3.4f, 0), "LivroMagico");
            Transform book = VoxelFactory.Pivot(bookHolder, Vector3.zero, "Livro");
            book.localRotation = Quaternion.Euler(-15, 0, 0);
            bookCoverL = VoxelFactory.Pivot(book, Vector3.zero, "CapaE");
            bookCoverR = VoxelFactory.Pivot(book, Vector3.zero, "CapaD");
            foreach (Transform cover in new[] { bookCoverL, bookCoverR })
            {
                bool left = cover == bookCoverL;
                // sx mirrors every offset, so the same code builds the left cover at negative x
                // and the right one at positive x.
                float sx = left ? -1f : 1f;
                VoxelFactory.Cube(cover, new Vector3(sx * 0.48f, 0, 0), new Vector3(0.92f, 0.08f, 1.25f), C(""), false, false, true, "v");
                VoxelFactory.Cube(cover, new Vector3(sx * 0.46f, 0.07f, 0), new Vector3(0.84f, 0.08f, 1.15f), C(""), false, false, true, "v");
                VoxelFactory.Cube(cover, new Vector3(sx * 0.48f, -0.05f, 0), new Vector3(0.5f, 0.03f, 0.5f), C("d9b75a"), false, false, true, "v");
                for (int j = 0; j < 5; j++)
                    VoxelFactory.Cube(cover, new Vector3(sx * 0.46f, 0.12f, -0.4f + j * 0.2f), new Vector3(0.6f, 0.02f, 0.05f), C(left ? "63e6ff" : "b46bff"), true, false, true, "v");
            }
            VoxelFactory.Cube(book, new Vector3(0, 0.02f, 0), new Vector3(0.1f, 0.12f, 1.25f), C("d9b75a"), false, false, true, "v");
            Transform runes = VoxelFactory.Pivot(bookHolder, Vector3.zero, "Runas");
            for (int i = 0; i < 10; i++)
            {
                float rad = i * 36f * Mathf.Deg2Rad;
                // Ten runes sit on a ring of radius 1.8, with every other one raised 0.35; the
                // ring gets a Spinner with speed (0, -45, 0).
                VoxelFactory.Cube(runes, new Vector3(Mathf.Cos(rad) * 1.8f, i % 2 * 0.35f, Mathf.Sin(rad) * 1.8f), new Vector3(0.2f, 0.3f, 0.04f), C(i % 2 == 0 ? "ffe680" : "bff6ff"), true, false, false, "v");
            }
            runes.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -45, 0);
            // AscendWeapon reads towerBook to place its white pillar on the book.
            towerBook = bookHolder;

            // -------- books flying around the hall --------
            string[] bookColors = { "a8322f", "3d6fb5", "2f8a5a", "8a4ad8", "d9b75a", "c86a3a" };
            // The 18 books are spread 20° apart. Radius cycles 5.5, 7.3, 9.1 and height cycles in
            // five steps of 2.4 from 4.5; book 7 gets radius 7.3 and height 9.3.
            for (int i = 0; i < 18; i++)
            {
                float ang = i / 18f * Mathf.PI * 2f;
                float radius = 5.5f + i % 3 * 1.8f;
                float y = 4.5f + i % 5 * 2.4f;
                Transform fb = VoxelFactory.Pivot(skyRoot, TowerPos + new Vector3(Mathf.Cos(ang) * radius, y, Mathf.Sin(ang) * radius), "LivroVoando");
                Transform left = VoxelFactory.Pivot(fb, Vector3.zero, "E");
                Transform right = VoxelFactory.Pivot(fb, Vector3.zero, "D");
                Color col = C(bookColors[i % bookColors.Length]);
                VoxelFactory.Cube(left, new Vector3(-0.22f, 0, 0), new Vector3(0.44f, 0.05f, 0.6f), col, false, false, true, "v");
                VoxelFactory.Cube(right, new Vector3(0.22f, 0, 0), new Vector3(0.44f, 0.05f, 0.6f), col, false, false, true, "v");
                VoxelFactory.Cube(left, new Vector3(-0.2f, 0.04f, 0), new Vector3(0.38f, 0.04f, 0.54f), C(""), false, false, true, "v");
                VoxelFactory.Cube(right, new Vector3(0.2f, 0.04f, 0), new Vector3(0.38f, 0.04f, 0.54f), C(""), false, false, true, "v");
                // The three lists are index-aligned: entry i of each refers to the same book, with
                // its angle and radius in flyBookPivots and its two halves in flyBookCovers.
                flyBooks.Add(fb);
                flyBookPivots.Add(new Vector2(ang, radius));
                flyBookCovers.Add(new[] { left, right });
            }

            // -------- the celestial crystal above the roof --------
            Transform crystalRoot = VoxelFactory.Pivot(skyRoot, TowerPos + new Vector3(0, roof + 24, 0), "CristalCeleste");
            Transform crystal = VoxelFactory.Pivot(crystalRoot, Vector3.zero, "Cristal");
            for (int i = 0; i < 9; i++)
            {
                // The widths form a diamond: layer 4 is 6.4 wide, and each step away loses 1.4,
                // down to 0.8 at layers 0 and 8. The layers are stacked 2.1 apart around the
                // centre.
                float width = 6.4f - Mathf.Abs(i - 4) * 1.4f;
                VoxelFactory.Cube(crystal, new Vector3(0, (i - 4) * 2.1f, 0), new Vector3(width, 2.1f, width), Color.Lerp(C("8af0ff"), C(""), i / 8f), true, false, false, "v");
            }
            VoxelFactory.Cube(crystal, Vector3.zero, new Vector3(1.6f, 15, 1.6f), Color.white, true, false, false, "v");
            Spinner spin = crystalRoot.gameObject.AddComponent<Spinner>();
            spin.speed = new Vector3(0, 22, 0);
            spin.bobAmount = 1.2f;
            spin.bobSpeed = 0.5f;
            Transform orbit = VoxelFactory.Pivot(crystalRoot, Vector3.zero, "Orbita");
            for (int i = 0; i < 6; i++)
            {
                float rad = i * 60f * Mathf.Deg2Rad;
                // The six orbit cubes sit on radius 8, with heights varied by sin(i × 1.3) inside
                // ±2.
                VoxelFactory.Cube(orbit, new Vector3(Mathf.Cos(rad) * 8, Mathf.Sin(i * 1.3f) * 2, Mathf.Sin(rad) * 8), Vector3.one * 1.3f, C(i % 2 == 0 ? "bff6ff" : "ffe680"), true, false, false, "v");
            }
            orbit.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -36, 0);
            GameObject lightGo = new GameObject("LuzCristal");
            // The light is parented with worldPositionStays false, so it sits at the crystal's
            // centre and moves with the root's bob.
            lightGo.transform.SetParent(crystalRoot, false);
            Light glow = lightGo.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = C("");
            glow.range = 55;
            glow.intensity = 1.5f;
            glow.shadows = LightShadows.None;
            towerCrystal = crystalRoot;
        }

        /// <summary>
        /// The sprites are built on the first call and the same array is returned on later calls.
        /// There is one 7x9 sprite per RuneArt entry, and each entry must have at least 7 rows of 5
        /// characters.
        /// </summary>
        Sprite[] GlyphSprites()
        {
            if (glyphSprites != null) return glyphSprites;
            glyphSprites = new Sprite[RuneArt.Length];
            for (int i = 0; i < RuneArt.Length; i++)
            {
                // a 5x7 rune inside a one-pixel clear border
                Texture2D t = new Texture2D(7, 9, TextureFormat.RGBA32, false);
                t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp;
                // HideAndDontSave keeps these runtime textures out of the hierarchy and scene
                // saves and stops them being unloaded as unused assets.
                t.hideFlags = HideFlags.HideAndDontSave;
                for (int yy = 0; yy < 9; yy++)
                    for (int xx = 0; xx < 7; xx++)
                    {
                        // Texture y counts upward while art rows count downward, so pixel row 1
                        // reads art row 6 and row 7 reads art row 0; the border pixels stay
                        // transparent.
                        bool on = xx > 0 && xx < 6 && yy > 0 && yy < 8 && RuneArt[i][6 - (yy - 1)][xx - 1] == '#';
                        t.SetPixel(xx, yy, new Color(1, 1, 1, on ? 1f : 0));
                    }
                t.Apply();
                // With 22 pixels per unit, a 7x9 sprite is about 0.32 by 0.41 world units, pivoted
                // at its centre.
                glyphSprites[i] = Sprite.Create(t, new Rect(0, 0, 7, 9),
                    new Vector2(0.5f, 0.5f), 22f);
            }
            return glyphSprites;
        }

        void SpawnGlyph(Vector3 from, Vector3 to, float dur, Color c)
        {
            // If no pooled material is available, no glyph is spawned.
            Material m = PoolMat();
            if (m == null) return;
            Glyph g = null;
            // A linear scan picks the first glyph whose object is inactive, which is a finished
            // one ready for reuse.
            foreach (Glyph gg in glyphs) if (!gg.sr.gameObject.activeSelf) { g = gg; break; }
            if (g == null)
            {
                if (glyphs.Count >= 60) return;   // bounded; the pool grows but never runs away
                GameObject go = new GameObject("Runa");
                go.transform.SetParent(skyRoot, false);
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sharedMaterial = m;
                g = new Glyph { sr = sr };
                glyphs.Add(g);
            }
            Sprite[] sp = GlyphSprites();
            // Random.Range with int arguments excludes the upper bound, so any sprite index can
            // come up.
            g.sr.sprite = sp[Random.Range(0, sp.Length)];
            // t is reset to 0 so a reused glyph starts its flight over, with fresh endpoints,
            // duration and colour.
            g.from = from; g.to = to; g.t = 0; g.dur = dur; g.c = c;
            g.arc = Random.Range(0.8f, 2.4f);   // a little height, so the streams don't collide
            g.sr.gameObject.SetActive(true);
        }
    }
}
