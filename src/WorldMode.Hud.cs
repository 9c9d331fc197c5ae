/*
 * Draws the open world's screen layer with the Gui helpers, in GUI units (screen pixels divided by
 * Gui.Scale). It reads the shared mode state (player, gen, the location flags and the panel flags)
 * and writes those flags back when a button is pressed. The life and experience bars keep their
 * animated values in fields across frames and advance them with unscaled time, so they keep moving
 * whatever the time scale. The minimap, compact map and big map convert world X and Z into map
 * rectangles. Each flips z, because world z grows upward on the map while GUI y grows downward.
 */
using UnityEngine;

namespace SelvaNex
{
    // The world's HUD and menus, in the order OnGUI draws them.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Side of the square minimap in GUI units. The compact map uses the same square, and the
        /// clock, zone title and panel buttons are placed below it by offsets from this value, so
        /// changing it moves them too.
        /// </summary>
        const float MiniSize = 240f;

        void DrawLoading()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.03f, 0.04f, 0.06f, 1f));
            // A missing generator or realm 0 shows the first realm's title, and any other realm
            // value shows the second.
            string realm = gen == null || gen.realm == 0 ? "MIDGARD" : "TERRAS DE VALHAR";
            Gui.Text(new Rect(0, Gui.H / 2f - 90, Gui.W, 60), realm, 44, Color.white, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0, Gui.H / 2f - 30, Gui.W, 30), "Gerando o mundo...", 20, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            Rect bar = new Rect(Gui.W / 2f - 300, Gui.H / 2f + 20, 600, 14);
            Gui.Bar(bar, loadProgress, Gui.Accent, new Color(1f, 1f, 1f, 0.1f));
            // loadProgress is a 0–1 fraction, so 0.456 shows as 46%.
            Gui.Text(new Rect(0, bar.yMax + 10, Gui.W, 26), Mathf.RoundToInt(loadProgress * 100f) + "%", 18, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Projects a world point to screen pixels, divides by Gui.Scale and flips y, because
        /// screen space counts up from the bottom and GUI space counts down from the top. It
        /// returns false for points behind the camera (z ≤ 0), whose projected x and y cannot be
        /// used, and callers skip those points.
        /// </summary>
        bool ToGui(Vector3 world, out Vector2 g)
        {
            Vector3 sp = cam.WorldToScreenPoint(world);
            g = new Vector2(sp.x / Gui.Scale, (Screen.height - sp.y) / Gui.Scale);
            return sp.z > 0f;
        }

        // Names, levels and hurt bars over the fighters near the player.
        void DrawNameplates()
        {
            if (player == null) return;
            Vector3 pp = player.transform.position;
            foreach (Fighter f in fighters)
            {
                // Skips empty slots, the player (DrawMyName draws that one), the dead and dummy
                // monsters.
                if (f == null || f == player || !f.IsAlive || f.monsterDef != null && f.monsterDef.dummy) continue;
                Vector3 p = f.transform.position;
                // A squared-distance test avoids a square root; only fighters within 35 m get a
                // plate.
                if ((p - pp).sqrMagnitude > 35f * 35f) continue;
                if (!ToGui(p + Vector3.up * 2.5f, out Vector2 g)) continue;
                string label = f.displayName + "  Nv " + f.level;
                // Bosses use Danger, other monsters white and fighters that are not monsters
                // Electric.
                Color c = f.isMonster ? (f.isBoss ? Gui.Danger : Color.white) : Gui.Electric;
                Gui.Text(new Rect(g.x - 120, g.y - 22, 240, 20), label, 14, c, TextAnchor.MiddleCenter, 2);
                // The bar appears only once a monster has lost life. Max(1, maxHp) keeps a zero
                // maxHp from dividing by zero.
                if (f.isMonster && f.hp < f.maxHp)
                    Gui.Bar(new Rect(g.x - 40, g.y, 80, 6), f.hp / Mathf.Max(1f, f.maxHp), Gui.Danger, new Color(0f, 0f, 0f, 0.5f));
            }
        }

        void DrawMyName()
        {
            // Uses the same 2.5 m offset as the nameplates, so the player's own name sits where
            // other names do.
            if (player == null || !player.IsAlive || !ToGui(player.transform.position + Vector3.up * 2.5f, out Vector2 g)) return;
            Gui.Text(new Rect(g.x - 120, g.y - 22, 240, 20), Save.charName, 14, Gui.Accent, TextAnchor.MiddleCenter, 2);
        }

        // The player's frame (top left): name, level, life and experience, gold.
        void DrawFrame()
        {
            Rect r = new Rect(20, 20, 380, 118);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.45f), 14);
            float hpF = player.hp / Mathf.Max(1f, player.maxHp);
            // A negative hpShown or a change of level snaps both bars to the real value, so a
            // level-up's new maxHp does not slide in from the old ratio.
            if (hpShown < 0f || hudLastLevel != Save.level) { hpShown = hpChip = hpF; hudLastLevel = Save.level; }
            // While real life is below the shown bar, the hurt time keeps refreshing, so the
            // chip's delay counts from when the shown bar stops falling.
            if (hpF < hpShown - 0.001f) hpLastHurt = Time.unscaledTime;
            // The shown bar moves 2 bar-widths per second. Dropping from 100 to 60 of 100 moves it
            // 0.4 in 0.2 s.
            hpShown = Mathf.MoveTowards(hpShown, hpF, Time.unscaledDeltaTime * 2f);
            // The chip never falls below hpShown while hurt is recent. Once 0.6 s pass with no
            // drop, it drains at 0.8 per second. In the example it waits at 1.0 and then takes 0.5
            // s to reach 0.6.
            hpChip = Time.unscaledTime - hpLastHurt > 0.6f ? Mathf.MoveTowards(hpChip, hpShown, Time.unscaledDeltaTime * 0.8f) : Mathf.Max(hpChip, hpShown);
            Gui.Text(new Rect(r.x + 16, r.y + 10, 250, 28), Save.charName, 22, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(r.xMax - 116, r.y + 12, 100, 24), "Nível " + Save.level, 18, Gui.Accent, TextAnchor.UpperRight, 2);
            Rect hb = new Rect(r.x + 16, r.y + 46, r.width - 32, 18);
            Gui.Rect(hb, new Color(0f, 0f, 0f, 0.5f));
            // The chip is drawn first and the green bar over it, so only the part of the chip
            // above hpShown shows as the pale strip, and a chip lagging below hpShown during
            // healing stays hidden.
            Gui.Rect(new Rect(hb.x, hb.y, hb.width * Mathf.Clamp01(hpChip), hb.height), new Color(1f, 0.9f, 0.6f, 0.8f));
            Gui.Rect(new Rect(hb.x, hb.y, hb.width * Mathf.Clamp01(hpShown), hb.height), new Color(0.35f, 0.9f, 0.45f));
            Gui.Text(hb, Mathf.CeilToInt(player.hp) + " / " + Mathf.CeilToInt(player.maxHp), 13, Color.white, TextAnchor.MiddleCenter, 2);
            // From level 50 up the bar stays full. Below that it is xp over XpToNext, with Max(1,
            // …) guarding a zero requirement.
            float xpF = Save.level >= 50 ? 1f : Save.xp / (float)Mathf.Max(1, WorldSave.XpToNext(Save.level));
            // Snaps on a level change, so the bar does not slide back from nearly full to the new
            // level's small fraction.
            if (xpShown < 0f || xpLastLevel != Save.level) { xpShown = xpF; xpLastLevel = Save.level; }
            xpShown = Mathf.MoveTowards(xpShown, xpF, Time.unscaledDeltaTime);
            Gui.Bar(new Rect(r.x + 16, r.y + 70, r.width - 32, 6), xpShown, Gui.Electric, new Color(0f, 0f, 0f, 0.5f));
            Gui.Gold(new Rect(r.x + 16, r.y + 82, 200, 28), Save.gold, 18, TextAnchor.MiddleLeft);
        }

        void DrawWeaponBar()
        {
            Rect r = new Rect(Gui.W / 2f - 170, Gui.H - 150, 340, 28);
            // A weaponId outside Names leaves the label empty instead of indexing past the array.
            string name = player.weaponId >= 0 && player.weaponId < WeaponRegistry.Names.Length ? WeaponRegistry.Names[player.weaponId] : "";
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.4f), 10);
            Gui.KeyCap(new Rect(r.x + 6, r.y + 4, 40, 20), "Tab");
            Gui.TextFit(new Rect(r.x + 54, r.y, r.width - 60, r.height), name, 16, Color.white, TextAnchor.MiddleLeft, 2);
        }

        void DrawPotion()
        {
            Rect r = new Rect(Gui.W / 2f + 250, Gui.H - 96, 64, 64);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.45f), 12);
            // The vial is dimmed to alpha 0.25 when no potions are left.
            Gui.RoundRect(new Rect(r.x + 20, r.y + 14, 24, 30), new Color(0.4f, 1f, 0.5f, Save.potions > 0 ? 0.9f : 0.25f), 8);
            // The cooldown shade covers the slot from the top in proportion to potionCd / 1.5:
            // 0.75 s left shades the top half, and any value from 1.5 up shades all of it.
            if (potionCd > 0f) Gui.Rect(new Rect(r.x, r.y, r.width, r.height * Mathf.Clamp01(potionCd / 1.5f)), new Color(0f, 0f, 0f, 0.5f));
            Gui.Text(new Rect(r.x, r.yMax - 22, r.width - 6, 20), "x" + Save.potions, 14, Color.white, TextAnchor.MiddleRight, 2);
            Gui.KeyCap(new Rect(r.x - 6, r.y - 6, 20, 20), "H");
        }

        // The map around the player (top right): the local map on the ground, the sky city's map
        // above, the dungeon's below.
        void DrawMinimap()
        {
            if (gen == null || player == null) return;
            Rect r = new Rect(Gui.W - MiniSize - 20, 20, MiniSize, MiniSize);
            Gui.RoundRect(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(0f, 0f, 0f, 0.5f), 12);
            Vector3 pp = player.transform.position;
            Texture2D tex; Vector2 origin; float size;
            // Chooses the texture, the world XZ corner and the side in metres for where the player
            // is: the dungeon's GridN × Cell square from dungeonOrigin, the sky map centred on the
            // world origin, or the generator's local map.
            if (inDungeon) { tex = dungeonMap; origin = new Vector2(dungeonOrigin.x, dungeonOrigin.z); size = GridN * Cell; }
            else if (inSky) { tex = skyMinimap; origin = new Vector2(-SkyMapSize / 2f, -SkyMapSize / 2f); size = SkyMapSize; }
            else { tex = gen.localMap; origin = gen.localMapOrigin; size = WorldGen.LocalMapSize; }
            if (tex != null) GUI.DrawTexture(r, tex);
            // Normalised position in the map, with v flipped like z. In the sky with the player at
            // x = z = 0, the origin is −size/2 on both axes, which gives (0.5, 0.5), the centre of
            // the map.
            Vector2 m = new Vector2((pp.x - origin.x) / size, 1f - (pp.z - origin.y) / size);
            Gui.RoundRect(new Rect(r.x + m.x * r.width - 4, r.y + m.y * r.height - 4, 8, 8), Gui.Accent, 4);
        }

        // The whole realm in the minimap's place, the player as a dot.
        void DrawCompactMap()
        {
            // Unlike DrawMinimap, this one draws nothing at all without gen.minimap.
            if (gen == null || gen.minimap == null || player == null) return;
            Rect r = new Rect(Gui.W - MiniSize - 20, 20, MiniSize, MiniSize);
            Gui.RoundRect(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(0f, 0f, 0f, 0.5f), 12);
            GUI.DrawTexture(r, gen.minimap);
            Vector2 m = WorldToMap(player.transform.position, r);
            Gui.RoundRect(new Rect(m.x - 4, m.y - 4, 8, 8), Gui.Accent, 4);
        }

        /// <summary>
        /// Places a world point on r across the whole realm. Adding WorldGen.Half moves x = −Half
        /// to r.x and x = −Half + Size to r.xMax, and z is flipped so higher z draws higher on the
        /// map.
        /// </summary>
        Vector2 WorldToMap(Vector3 p, Rect r)
        {
            float size = WorldGen.Size;
            return new Vector2(r.x + (p.x + WorldGen.Half) / size * r.width, r.y + (1f - (p.z + WorldGen.Half) / size) * r.height);
        }

        void DrawClock()
        {
            // Without a Background instance the night value is 0, which reads as day; anything
            // above 0.5 reads as night.
            float night = Background.I != null ? Background.I.Night : 0f;
            Rect r = new Rect(Gui.W - MiniSize - 20, MiniSize + 32, MiniSize, 24);
            Gui.Text(r, (night > 0.5f ? "Noite" : "Dia") + "   " + Mathf.RoundToInt(tempShown) + " °C", 15, Gui.GlassSub, TextAnchor.MiddleRight, 1);
        }

        void DrawZoneTitle()
        {
            // The zone value 255 hides the title block.
            if (curZone == (Zone)255) return;
            Rect r = new Rect(Gui.W - MiniSize - 20, MiniSize + 56, MiniSize, 26);
            Gui.TextFit(r, Zones.Name(curZone), 18, Zones.Safe(curZone) ? Gui.Accent : Color.white, TextAnchor.MiddleRight, 2);
            // The sky zone gets no level line.
            if (curZone != Zone.Sky)
                Gui.Text(new Rect(r.x, r.yMax, r.width, 20), Zones.LevelText(curZone), 13, Gui.GlassSub, TextAnchor.MiddleRight, 1);
        }

        // The panels' buttons down the right side.
        void DrawHudButtons()
        {
            if (player == null) return;
            float x = Gui.W - 190, y = MiniSize + 110;
            // Each button toggles its own panel and closes the panels it shares space with.
            // Inventory and skills close each other and the map; companions and social close each
            // other and the inventory.
            if (Gui.Button(new Rect(x, y, 170, 36), "Inventário (I)", Gui.PanelLight, 15)) { showInv = !showInv; showTree = showMap = false; }
            if (Gui.Button(new Rect(x, y + 42, 170, 36), "Habilidades (K)", Gui.PanelLight, 15)) { showTree = !showTree; showInv = showMap = false; }
            // Opening goes through OpenBigMap, so zoom and selection reset each time the map
            // opens.
            if (Gui.Button(new Rect(x, y + 84, 170, 36), "Mapa (M)", Gui.PanelLight, 15)) { if (showMap) showMap = false; else OpenBigMap(); }
            if (Gui.Button(new Rect(x, y + 126, 170, 36), "Companheiros", Gui.PanelLight, 15)) { showCompanions = !showCompanions; showInv = showSocial = false; }
            if (Gui.Button(new Rect(x, y + 168, 170, 36), "Social", Gui.PanelLight, 15)) { showSocial = !showSocial; showInv = showCompanions = false; }
            if (Gui.Button(new Rect(x, y + 210, 170, 36), "Menu (Esc)", Gui.PanelLight, 15)) menuOpen = !menuOpen;
        }

        void DrawPrompt()
        {
            // Shown only when the nearest interactable has a non-empty prompt.
            if (nearest == null || string.IsNullOrEmpty(nearest.prompt)) return;
            Rect r = new Rect(Gui.W / 2f - 260, Gui.H - 230, 520, 40);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.55f), 12);
            Gui.KeyCap(new Rect(r.x + 10, r.y + 8, 24, 24), "F");
            Gui.TextFit(new Rect(r.x + 44, r.y, r.width - 54, r.height), nearest.prompt, 18, Color.white, TextAnchor.MiddleLeft, 2);
        }

        void DrawHint(string text)
        {
            Rect r = new Rect(Gui.W / 2f - 420, Gui.H - 230, 840, 36);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.5f), 12);
            Gui.TextFit(r, text, 16, Color.white, TextAnchor.MiddleCenter, 1);
        }

        void DrawAutoRun()
        {
            Gui.Text(new Rect(Gui.W / 2f - 200, Gui.H - 262, 400, 24), "Corrida automática  (=)", 16, Gui.Accent, TextAnchor.MiddleCenter, 2);
        }

        void DrawDialog()
        {
            // The panel grows 52 units per button, and its top moves up by the same amount: y = H
            // − 360 − 52n and height = 130 + 52n, so its bottom stays at H − 230. With two buttons
            // it is 234 tall and starts at H − 464.
            Rect p = new Rect(Gui.W / 2f - 420, Gui.H - 240 - 52 * dialog.buttons.Count - 120, 840, 130 + 52 * dialog.buttons.Count);
            Gui.Box(p, new Color(0.05f, 0.06f, 0.1f, 0.95f), dialog.color);
            Gui.Text(new Rect(p.x + 24, p.y + 14, p.width - 48, 32), dialog.title, 24, dialog.color, TextAnchor.UpperLeft, 2);
            // A null text is drawn as empty.
            Gui.Para(new Rect(p.x + 24, p.y + 52, p.width - 48, 70), dialog.text ?? "", 17, new Color(1f, 1f, 1f, 0.85f));
            // The local reference keeps the loop on this dialog's buttons even if a callback
            // replaces the dialog field.
            var d = dialog;
            for (int i = 0; i < d.buttons.Count; i++)
            {
                var b = d.buttons[i];
                if (Gui.Button(new Rect(p.x + 24, p.y + 124 + i * 52, p.width - 48, 44), b.Key, Gui.PanelLight, 17))
                {
                    b.Value?.Invoke();
                    // Stops after the first clicked button, so one click runs exactly one action
                    // and the loop reads nothing a callback may have changed.
                    break;
                }
            }
        }

        void OpenBigMap()
        {
            showMap = true; mapCompact = false;
            mapSelected = -1;
            // Zoom is in metres per GUI unit: 1 in the sky and 4 on the ground. Setting the target
            // and the current value together makes the map open at that zoom without easing toward
            // it.
            mapTargetMpp = mapMpp = inSky ? 1f : 4f;
            Sfx.Play(Snd.Click, 0.5f, 1.1f);
        }

        // The realm's big map around the player: the minimap under the sharper detail texture,
        // shrines and docks marked, the scroll zooms.
        void DrawMap()
        {
            if (gen == null || player == null) return;
            Rect p = new Rect(60, 60, Gui.W - 120, Gui.H - 120);
            Gui.Box(p, new Color(0.03f, 0.05f, 0.08f, 0.97f), Gui.Accent);
            Gui.Text(new Rect(p.x + 24, p.y + 12, 600, 34), inSky ? "HIMMELSTOR" : gen.realm == 0 ? "MAPA DE MIDGARD" : "MAPA DE VALHAR", 26, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 190, p.y + 12, 170, 40), "FECHAR (M)", Gui.PanelLight, 16)) { showMap = false; return; }
            Rect m = new Rect(p.x + 20, p.y + 64, p.width - 40, p.height - 84);
            float scroll = InputUtil.Scroll();
            // Scrolling up multiplies the zoom by 0.8 (closer) and scrolling down by 1.25. It is
            // clamped between 0.5 and the zoom at which the whole realm spans the map's width.
            if (Mathf.Abs(scroll) > 0.01f) mapTargetMpp = Mathf.Clamp(mapTargetMpp * (scroll > 0 ? 0.8f : 1.25f), 0.5f, WorldGen.Size / m.width);
            // Eases the zoom toward its target each frame. The factor grows with frame time, so
            // the easing speed stays roughly steady as frame rate changes.
            mapMpp = Mathf.Lerp(mapMpp, mapTargetMpp, Time.unscaledDeltaTime * 10f);
            Vector3 pp = player.transform.position;
            // The world XZ rectangle the map shows, centred on the player. A 1000-unit-wide map
            // area at 4 m per unit spans 4000 m.
            Rect view = new Rect(pp.x - m.width * mapMpp / 2f, pp.z - m.height * mapMpp / 2f, m.width * mapMpp, m.height * mapMpp);
            if (inSky)
            {
                if (skyMinimap != null) GUI.DrawTexture(m, skyMinimap, ScaleMode.ScaleToFit);
            }
            else
            {
                if (gen.minimap != null) GUI.DrawTexture(m, gen.minimap, ScaleMode.ScaleToFit);
                // Asks the generator each frame for detail covering the current view. detailMap is
                // drawn over the base map only once it exists.
                gen.RequestDetail(view);
                if (gen.detailMap != null) GUI.DrawTexture(m, gen.detailMap, ScaleMode.ScaleToFit);
                for (int i = 0; i < gen.shrines.Length; i++)
                    if (Save.shrines[gen.ShrineBase + i]) MapMark(m, view, gen.shrines[i], "shrine", Gui.Electric);
                foreach (Dock dk in gen.docks) MapMark(m, view, dk.land, "anchor", Color.white);
            }
            // The player marker is drawn last so it sits above every other mark.
            MapMark(m, view, pp, "player", Gui.Accent);
            Gui.Text(new Rect(p.x + 24, p.yMax - 30, 800, 22), "Role o mouse para aproximar  •  azul: santuários descobertos  •  branco: cais", 14, Gui.GlassSub, TextAnchor.UpperLeft, 1);
        }

        void MapMark(Rect m, Rect view, Vector3 w, string icon, Color c)
        {
            // u and v place the point inside view, with v flipped. Points outside 0–1 are off the
            // shown area and are skipped, and the 16-unit glyph is centred on the point.
            float u = (w.x - view.x) / view.width, v = 1f - (w.z - view.y) / view.height;
            if (u < 0f || u > 1f || v < 0f || v > 1f) return;
            MapIcons.Glyph(new Rect(m.x + u * m.width - 8, m.y + v * m.height - 8, 16, 16), icon, c);
        }

        // The pause menu.
        void DrawMenu()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.5f));
            Rect p = new Rect(Gui.W / 2f - 220, Gui.H / 2f - 210, 440, 420);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x, p.y + 20, p.width, 40), "MENU", 30, Color.white, TextAnchor.MiddleCenter, 3);
            float y = p.y + 84;
            if (Gui.Button(new Rect(p.x + 40, y, p.width - 80, 52), "Continuar", Gui.PanelLight, 20)) menuOpen = false;
            if (Gui.Button(new Rect(p.x + 40, y + 62, p.width - 80, 52), "Opções", Gui.PanelLight, 20)) Options.Open = true;
            if (Gui.Button(new Rect(p.x + 40, y + 124, p.width - 80, 52), "Controles", Gui.PanelLight, 20)) showControls = true;
            // Returns right after Exit so the rest of the menu is neither drawn nor clicked in
            // this frame.
            if (Gui.Button(new Rect(p.x + 40, y + 186, p.width - 80, 52), "Voltar ao título", Gui.PanelLight, 20)) { menuOpen = false; Exit(false); return; }
            // Saves before quitting the application.
            if (Gui.Button(new Rect(p.x + 40, y + 248, p.width - 80, 52), "Sair do jogo", Gui.Danger, 20)) { WorldSave.Save(); Application.Quit(); }
        }

        // Every key the game reads, once each.
        static readonly string[] ControlKeys =
        {
            "WASD", "andar", "Espaço", "pular (no voo: subir)", "Mouse", "atacar e mirar", "Q / E", "habilidades da arma",
            "R", "habilidade suprema", "Shift", "esquiva", "1-4", "habilidades de suporte", "Tab", "trocar de arma", "H", "poção",
            "B", "Cristal Memento", "F", "interagir", "I", "inventário", "K", "habilidades", "M", "mapa", "N", "montaria",
            "P", "companheiros", "- / X", "voar na espada / impulso", "Ctrl", "descer no voo", "G", "modo construção",
            "F1 / F2", "invocar veleiro / galeão", "PgUp / PgDn", "trocar de assento no navio",
            "V", "visão 3D / isométrica", "Z / C", "girar a câmera", "=", "corrida automática", "5-8", "emotes",
            "T", "falar (voz, online)", "Enter", "chat", "Esc", "menu",
        };

        void DrawControlsBox()
        {
            // ControlKeys holds key and description pairs, so Length / 2 is the number of entries,
            // and rows splits them into two columns rounding up. With the 28 pairs listed, rows is
            // 14 and the panel is 136 + 14 × 32 = 584 tall.
            int rows = (ControlKeys.Length / 2 + 1) / 2;
            Rect p = new Rect(Gui.W / 2f - 500, Gui.H / 2f - 300, 1000, 136 + rows * 32);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x, p.y + 16, p.width, 36), "CONTROLES", 26, Color.white, TextAnchor.MiddleCenter, 3);
            for (int i = 0; i < ControlKeys.Length / 2; i++)
            {
                // Entries 0 to rows − 1 fill the left column, and the rest fill the right column,
                // 480 units across.
                float x = p.x + 40 + i / rows * 480, y = p.y + 66 + i % rows * 32;
                Gui.Text(new Rect(x, y, 150, 28), ControlKeys[i * 2], 17, Gui.Accent, TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(x + 160, y, 290, 28), ControlKeys[i * 2 + 1], 17, Color.white, TextAnchor.MiddleLeft, 1);
            }
            if (Gui.Button(new Rect(p.x + p.width / 2f - 100, p.yMax - 62, 200, 46), "Fechar", Gui.PanelLight, 18)) showControls = false;
        }

        void DrawDeath()
        {
            // A death that can be revived shows the revive screen instead of the respawn
            // countdown.
            if (canBeRevived) { DrawDeathRevive(); return; }
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.2f, 0f, 0f, 0.35f));
            Gui.Text(new Rect(0, Gui.H * 0.4f, Gui.W, 60), "VOCÊ CAIU", 48, new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleCenter, 3);
            // The countdown rounds up and never shows a negative number.
            Gui.Text(new Rect(0, Gui.H * 0.4f + 64, Gui.W, 30), "renascendo em " + Mathf.CeilToInt(Mathf.Max(0f, deadTimer)) + " s", 20, Color.white, TextAnchor.MiddleCenter, 1);
        }
    }
}
