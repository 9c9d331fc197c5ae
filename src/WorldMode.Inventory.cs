/*
 * Panels for the bag, the storage, the forge and the rune table. All of them change the save's
 * lists (items, storage, mats, gold) in place, by index, and call WorldSave.Save after each
 * change. ItemColumn is the list widget they share. It returns an index into the full list even
 * when it hides some rows, so callers use that index on Save.items or Save.storage directly.
 * Selections held as indices (invSel, socketTarget, runeFuseSel) are cleared after removals,
 * because removing an item shifts every later index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Painéis: inventário (I), armazém, forja, mesa de runas
        // ------------------------------------------------------------------

        static readonly Color[] RarityCol = { new Color(0.85f, 0.85f, 0.85f), new Color(0.45f, 0.95f, 0.5f), new Color(0.4f, 0.65f, 1f), new Color(0.75f, 0.45f, 1f), new Color(1f, 0.7f, 0.25f) };
        /// <summary>
        /// Indexed by (int)rarity, like RarityCol above: five entries, Common first and Legendary
        /// last.
        /// </summary>
        static readonly string[] RarityNames = { "Comum", "Incomum", "Raro", "Épico", "Lendário" };
        /// <summary>
        /// Element 0 has an empty name. ItemText clamps an element to 0–4 before indexing.
        /// </summary>
        static readonly string[] ElementNames = { "", "Fogo", "Gelo", "Raio", "Sombra" };

        // Runas do livro da Torre: 5x7, '#' aceso.
        static readonly string[][] RuneArt =
        {
            new[] { "..#..", ".###.", "#.#.#", "..#..", "..#..", ".#.#.", "#...#" },
            new[] { "#...#", ".#.#.", "..#..", "#####", "..#..", ".#.#.", "#...#" },
            new[] { "###..", "#..#.", "###..", "#..#.", "#...#", "#...#", "#...#" },
            new[] { "..#..", "..##.", "..#.#", "..#..", "..#..", "..#..", "..#.." },
            new[] { "#.#.#", "#.#.#", ".###.", "..#..", ".###.", "#.#.#", "#.#.#" },
            new[] { ".###.", "#...#", "#.#.#", "#.#.#", "#.#.#", "#...#", ".###." },
            new[] { "#####", "..#..", "..#..", ".###.", "..#..", "..#..", "#####" },
            new[] { "#...#", "##.##", "#.#.#", "#...#", "#.#.#", "##.##", "#...#" },
        };

        /// <summary>
        /// 5 × level × (rarity index + 1): a level 10 item of rarity index 2 sells for 5 × 10 × 3 =
        /// 150.
        /// </summary>
        static int SellPrice(Item it) { return 5 * it.level * ((int)it.rarity + 1); }

        /// <summary>
        /// Builds the multi-line description: rarity and level, then either the rune's element or
        /// the weapon type, power and filled over total sockets, then the item's own bonus and one
        /// line per socketed rune.
        /// </summary>
        string ItemText(Item it)
        {
            string s = RarityNames[(int)it.rarity] + "  •  nível " + it.level;
            if (it.rune) s += "\nRuna de " + ElementNames[Mathf.Clamp(it.element, 0, 4)];
            else s += "\n" + WeaponRegistry.Names[it.weapon] + "  •  poder " + it.power + "  •  encaixes " + it.runes.Count + "/" + it.sockets;
            // value is a fraction. Multiplying by 1000, rounding and dividing by 10 gives a
            // percent with one decimal, so 0.0567 shows as 5.7%. Items with value 0 get no bonus
            // line.
            if (it.value > 0f) s += "\n+" + Mathf.RoundToInt(it.value * 1000f) / 10f + "% " + PStatNames[(int)it.stat];
            foreach (Item r in it.runes) s += "\n  runa: +" + Mathf.RoundToInt(r.value * 1000f) / 10f + "% " + PStatNames[(int)r.stat];
            return s;
        }

        /// <summary>A column of item rows; returns the index clicked, or -1.</summary>
        int ItemColumn(Rect r, List<Item> list, ref Vector2 scroll, int sel, System.Predicate<Item> show)
        {
            int clicked = -1;
            scroll = GUI.BeginScrollView(r, scroll, new Rect(0, 0, r.width - 20, Mathf.Max(r.height, list.Count * 50f)));
            float y = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                Item it = list[i];
                // Hidden rows take no space, but i stays the index in the full list, and that
                // index is what gets returned.
                if (!show(it)) continue;
                Rect row = new Rect(0, y, r.width - 24, 46);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), i == sel);
                var tex = ItemIcons.Get(it);
                if (tex != null) GUI.DrawTexture(new Rect(row.x + 6, row.y + 5, 36, 36), tex, ScaleMode.ScaleToFit);
                // Save.weaponEquip holds the uid of the equipped item for each weapon type; runes
                // are never shown as equipped.
                bool equipped = !it.rune && Save.weaponEquip[it.weapon] == it.uid;
                Gui.TextFit(new Rect(row.x + 50, row.y, row.width - 60, row.height), it.name + (equipped ? "  (equipado)" : "") + "  Nv " + it.level, 15, RarityCol[(int)it.rarity], TextAnchor.MiddleLeft, 1);
                // IMGUI gives the mouse position in the scroll view's own space, so it matches
                // row. The event is consumed so no other control also reacts to the click.
                if (Event.current.type == EventType.MouseDown && row.Contains(Event.current.mousePosition)) { clicked = i; Event.current.Use(); }
                y += 50f;
            }
            GUI.EndScrollView();
            return clicked;
        }

        void DrawInventory()
        {
            Rect p = new Rect(Gui.W / 2f - 560, 80, 1120, Gui.H - 160);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x + 26, p.y + 16, 500, 40), "INVENTÁRIO", 30, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(p.x + 300, p.y + 24, 400, 30), Save.gold + " ouro  •  " + Save.potions + " poções  •  " + Save.items.Count + "/" + BagSize, 16, Gui.Accent, TextAnchor.UpperLeft, 1);
            if (Gui.Button(new Rect(p.xMax - 170, p.y + 16, 150, 44), "FECHAR", Gui.PanelLight, 18)) { showInv = false; socketTarget = -1; return; }
            string[] tabs = { "Materiais", "Equipamentos", "Runas" };
            for (int t = 0; t < 3; t++)
                if (Gui.Button(new Rect(p.x + 26 + t * 190, p.y + 70, 180, 40), tabs[t], Gui.PanelLight, 16, invTab == t)) { invTab = t; invSel = -1; }
            Rect list = new Rect(p.x + 26, p.y + 124, 560, p.height - 150);
            Rect info = new Rect(p.x + 610, p.y + 124, p.width - 636, p.height - 150);
            // The materials tab draws a two-column grid of counts from Save.mats, greyed at zero,
            // and returns before the item list.
            if (invTab == 0)
            {
                for (int m = 0; m < Materials.Names.Length; m++)
                {
                    Rect r = new Rect(list.x + (m % 2) * 540, list.y + (m / 2) * 40, 520, 36);
                    Gui.Rect(new Rect(r.x, r.y + 8, 20, 20), Materials.Colors[m]);
                    Gui.Text(new Rect(r.x + 30, r.y, 480, 36), Materials.Names[m] + ":  " + Save.mats[m], 16, Save.mats[m] > 0 ? Color.white : new Color(1, 1, 1, 0.4f), TextAnchor.MiddleLeft, 1);
                }
                return;
            }
            bool runes = invTab == 2;
            // The runes tab lists items with rune set, and the equipment tab lists the rest.
            int c = ItemColumn(list, Save.items, ref invScroll, invSel, it => it.rune == runes);
            if (c >= 0)
            {
                // escolher uma runa e depois o equipamento: encaixa
                if (socketTarget >= 0 && !Save.items[c].rune && socketTarget < Save.items.Count) { SocketRune(socketTarget, c); socketTarget = -1; }
                else invSel = c;
            }
            // A selection left out of range after removals draws no detail panel.
            if (invSel < 0 || invSel >= Save.items.Count) return;
            Item sel = Save.items[invSel];
            Gui.GlassInset(info, 14);
            Gui.TextFit(new Rect(info.x + 16, info.y + 12, info.width - 32, 30), sel.name, 22, RarityCol[(int)sel.rarity], TextAnchor.UpperLeft, 1);
            Gui.Para(new Rect(info.x + 16, info.y + 50, info.width - 32, 200), ItemText(sel), 16, Color.white);
            float by = info.yMax - 60;
            if (!sel.rune && Gui.Button(new Rect(info.x + 16, by, 160, 44), "Equipar", Gui.Accent, 16))
            {
                Save.weaponEquip[sel.weapon] = sel.uid;
                // Equipping into the active weapon type reapplies stats and refreshes the
                // equipment in place; any other type switches weapons through ChangeWeapon.
                if (sel.weapon == Save.weapon) { ApplyStats(false); RefreshEquipment(); } else ChangeWeapon(sel.weapon);
                Sfx.Play(Snd.Click, 0.6f, 1.1f);
                WorldSave.Save();
            }
            if (sel.rune && Gui.Button(new Rect(info.x + 16, by, 160, 44), socketTarget == invSel ? "Escolha o item" : "Encaixar", Gui.Accent, 16))
            { socketTarget = invSel; invTab = 1; }
            if (sel.rune && Gui.Button(new Rect(info.x + 186, by, 170, 44), "Mesa de runas", Gui.PanelLight, 16))
            { showInv = false; showRuneTable = true; runeFuseSel = -1; }
            // The equipped item of a weapon type cannot be sold; runes always can.
            bool inUse = !sel.rune && Save.weaponEquip[sel.weapon] == sel.uid;
            if (!inUse && Gui.Button(new Rect(info.xMax - 196, by, 180, 44), "Vender (" + SellPrice(sel) + ")", Gui.Danger, 16))
            {
                Save.gold += SellPrice(sel);
                // Removing shifts later indices, so the selection is cleared.
                Save.items.RemoveAt(invSel); invSel = -1;
                Sfx.Play(Snd.Coin, 0.7f, 1f);
                WorldSave.Save();
            }
        }

        /// <summary>
        /// Moves a rune from the bag into an item's runes, or shows a toast when every socket is
        /// taken. Both items are read before the removal, so the index shift does not matter.
        /// invSel is cleared for the same reason, and ApplyStats recomputes stats with the new
        /// bonus.
        /// </summary>
        void SocketRune(int runeIndex, int itemIndex)
        {
            Item rune = Save.items[runeIndex], it = Save.items[itemIndex];
            if (it.runes.Count >= it.sockets) { Toast("Sem encaixe livre", it.name + " tem " + it.sockets + " encaixes", C("ff8a5c")); return; }
            it.runes.Add(rune);
            Save.items.RemoveAt(runeIndex);
            invSel = -1;
            ApplyStats(false);
            Sfx.Play(Snd.Rune, 0.7f, 1.1f);
            WorldSave.Save();
        }

        /// <summary>Bag on the left, storage on the right: a click moves the item across.</summary>
        void DrawStorage()
        {
            Rect p = new Rect(Gui.W / 2f - 560, 80, 1120, Gui.H - 160);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x + 26, p.y + 16, 600, 40), "ARMAZÉM  " + Save.storage.Count + "/" + Save.storageSize, 30, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 170, p.y + 16, 150, 44), "FECHAR", Gui.PanelLight, 18)) { showStorage = false; return; }
            Gui.Text(new Rect(p.x + 26, p.y + 70, 500, 30), "Mochila (clique para guardar)", 16, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(p.x + 580, p.y + 70, 500, 30), "Armazém (clique para pegar)", 16, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            // Both columns list every entry and highlight nothing (sel −1).
            int bagClick = ItemColumn(new Rect(p.x + 26, p.y + 104, 520, p.height - 130), Save.items, ref storageScrollL, -1, it => true);
            int storeClick = ItemColumn(new Rect(p.x + 580, p.y + 104, 520, p.height - 130), Save.storage, ref storageScrollR, -1, it => true);
            if (bagClick >= 0)
            {
                Item it = Save.items[bagClick];
                // The item equipped for its weapon type stays in the bag, and storage is capped at
                // storageSize.
                if (!it.rune && Save.weaponEquip[it.weapon] == it.uid) Toast("Item equipado", "desequipe antes de guardar", C("ff8a5c"));
                else if (Save.storage.Count >= Save.storageSize) Toast("Armazém cheio", "até " + Save.storageSize + " itens", C("ff8a5c"));
                else { Save.items.RemoveAt(bagClick); Save.storage.Add(it); Sfx.Play(Snd.Click, 0.5f, 1f); WorldSave.Save(); }
            }
            if (storeClick >= 0)
            {
                // Taking an item out is refused while the bag is full.
                if (BagFull) Toast("Mochila cheia", "libere espaço no inventário", C("ff8a5c"));
                else { Item it = Save.storage[storeClick]; Save.storage.RemoveAt(storeClick); Save.items.Add(it); Sfx.Play(Snd.Click, 0.5f, 1f); WorldSave.Save(); }
            }
        }

        // ---------------- forja ----------------
        static Rarity ForgeRarity(int metal)
        {
            // Maps a material index to the rarity it gives: 21 gives Legendary, other values from
            // 15 up Epic, 14 Rare, 13 Uncommon and everything else Common.
            if (metal == 21) return Rarity.Legendary;
            if (metal >= 15) return Rarity.Epic;
            if (metal == 14) return Rarity.Rare;
            return metal == 13 ? Rarity.Uncommon : Rarity.Common;
        }

        void DrawForge()
        {
            // The preview is prepared and updated before anything is drawn, so forgeRT shows the
            // grid as it stood after the previous frame's edits.
            EnsureForgePreview();
            UpdateForgePreview();
            var ev = Event.current;
            Rect p = new Rect(Gui.W / 2f - 640, 60, 1280, Gui.H - 120);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x + 26, p.y + 16, 500, 40), "FORJA", 30, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 170, p.y + 16, 150, 44), "FECHAR", Gui.PanelLight, 18)) { showForge = false; return; }
            // tipo de arma
            for (int t = 0; t < 18; t++)
                if (Gui.Button(new Rect(p.x + 26 + (t % 6) * 150, p.y + 66 + (t / 6) * 40, 144, 36), WeaponRegistry.Names[t], Gui.PanelLight, 13, forgeType == t) && forgeType != t)
                { forgeType = t; LoadTemplate(t, forgeMat); }
            // grade: clique pinta com o material, botão direito apaga
            int gw = forgeGrid.GetLength(0), gh = forgeGrid.GetLength(1);
            // Cells are 26 units apart and drawn 24 wide, which leaves a 2-unit gap.
            float cs = 26f;
            Rect grid = new Rect(p.x + 40, p.y + 200, gw * cs, gh * cs);
            Gui.GlassInset(new Rect(grid.x - 8, grid.y - 8, grid.width + 16, grid.height + 16), 10);
            // A mouse-down inside the grid starts a stroke: button 0 paints and button 1 erases. A
            // mouse-up anywhere ends it, so a drag changes every cell the mouse passes over.
            if (ev.type == EventType.MouseDown && grid.Contains(ev.mousePosition)) { forgePainting = ev.button == 0; forgeErasing = ev.button == 1; }
            if (ev.type == EventType.MouseUp) forgePainting = forgeErasing = false;
            for (int x = 0; x < gw; x++)
                for (int y = 0; y < gh; y++)
                {
                    // y is flipped, so row 0 sits at the bottom of the grid.
                    Rect c = new Rect(grid.x + x * cs, grid.yMax - (y + 1) * cs, cs - 2, cs - 2);
                    if ((forgePainting || forgeErasing) && c.Contains(ev.mousePosition))
                    {
                        // −1 marks an empty cell. forgeDirty is set only when a cell actually
                        // changes.
                        int want = forgeErasing ? -1 : forgeMat;
                        if (forgeGrid[x, y] != want) { forgeGrid[x, y] = want; forgeDirty = true; }
                    }
                    int m = forgeGrid[x, y];
                    Gui.Rect(c, m >= 0 ? Materials.Colors[m] : new Color(1, 1, 1, 0.06f));
                }
            // paleta de materiais
            float px = grid.xMax + 40;
            Gui.Text(new Rect(px, p.y + 196, 300, 26), "Material", 16, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            for (int m = 0; m < Materials.Names.Length; m++)
            {
                Rect r = new Rect(px + (m % 2) * 190, p.y + 226 + (m / 2) * 34, 184, 30);
                // The label drops the shared ore prefix from the name and shows the amount in
                // stock.
                if (Gui.Button(r, Materials.Names[m].Replace("Minério de ", "") + " " + Save.mats[m], Gui.PanelLight, 12, forgeMat == m)) forgeMat = m;
                Gui.Rect(new Rect(r.x + 4, r.y + 8, 12, 14), Materials.Colors[m]);
            }
            // custo e prévia
            var need = new int[Materials.Names.Length];
            // best starts at 12, which ForgeRarity maps to Common, so a grid without higher
            // materials forges a Common item.
            int blocks = 0, best = 12;
            // Counts cells per material and keeps the material with the highest rarity. 10 cells
            // of 13 plus 2 of 14 give Rare.
            foreach (int m in forgeGrid) if (m >= 0) { need[m]++; blocks++; if (ForgeRarity(m) > ForgeRarity(best)) best = m; }
            // Costs 4 gold per block, so 20 blocks cost 80.
            int gold = blocks * 4;
            // An empty grid cannot be forged, and each material's count must also be in stock.
            bool enough = Save.gold >= gold && blocks > 0;
            for (int m = 0; m < need.Length; m++) if (need[m] > Save.mats[m]) enough = false;
            Rect pv = new Rect(p.xMax - 420, p.y + 196, 380, 380);
            if (forgeRT != null) GUI.DrawTexture(pv, forgeRT, ScaleMode.ScaleToFit);
            forgeName = Gui.Field(new Rect(pv.x, pv.yMax + 16, pv.width, 44), forgeName, 28, false, "ForgeName");
            Rarity rar = ForgeRarity(best);
            Gui.Text(new Rect(pv.x, pv.yMax + 70, pv.width, 26), RarityNames[(int)rar] + "  •  " + blocks + " blocos  •  " + gold + " ouro", 16, RarityCol[(int)rar], TextAnchor.UpperLeft, 1);
            if (Gui.Button(new Rect(pv.x, pv.yMax + 104, pv.width, 52), enough ? "FORJAR" : "Faltam materiais ou ouro", enough ? Gui.Accent : Gui.PanelLight, 20) && enough)
            {
                for (int m = 0; m < need.Length; m++) Save.mats[m] -= need[m];
                Save.gold -= gold;
                // The item level is the player's level, never below 1.
                Item it = ItemGen.Equipment(rng, Mathf.Max(1, Save.level), rar, forgeType);
                // An empty name field keeps the generated name.
                if (!string.IsNullOrEmpty(forgeName)) it.name = forgeName;
                // Without a player, the item is given at the world origin.
                GiveItem(it, player != null ? player.transform.position : Vector3.zero);
                Sfx.Play(Snd.Anvil, 0.9f, 1f);
                Fx.Banner("FORJADO!", it.name, RarityCol[(int)rar], 2.4f);
                WorldSave.Save();
            }
        }

        // ---------------- mesa de runas ----------------
        /// <summary>Three runes of one rarity fuse into one of the next rarity, of the chosen element.</summary>
        void DrawRuneTable()
        {
            Rect p = new Rect(Gui.W / 2f - 500, 100, 1000, Gui.H - 200);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x + 26, p.y + 16, 600, 40), "MESA DE RUNAS", 30, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 170, p.y + 16, 150, 44), "FECHAR", Gui.PanelLight, 18)) { showRuneTable = false; return; }
            Gui.Para(new Rect(p.x + 26, p.y + 66, p.width - 52, 50), "Escolha uma runa: três runas da mesma raridade se fundem numa runa da raridade seguinte, do elemento escolhido (custa 200 de ouro).", 16, Color.white);
            // Shares invScroll with the inventory, so both panels keep the same scroll offset.
            int c = ItemColumn(new Rect(p.x + 26, p.y + 130, 520, p.height - 160), Save.items, ref invScroll, runeFuseSel, it => it.rune);
            if (c >= 0) runeFuseSel = c;
            float x = p.x + 580;
            for (int e = 1; e <= 4; e++)
                if (Gui.Button(new Rect(x + ((e - 1) % 2) * 190, p.y + 130 + ((e - 1) / 2) * 50, 180, 44), ElementNames[e], Gui.PanelLight, 16, runeElement == e)) runeElement = e;
            // Nothing past the list is shown until a valid rune is selected.
            if (runeFuseSel < 0 || runeFuseSel >= Save.items.Count || !Save.items[runeFuseSel].rune) return;
            Rarity r = Save.items[runeFuseSel].rarity;
            var same = new List<int>();
            // Collects the first three runes of the selected rune's rarity, in bag order.
            for (int i = 0; i < Save.items.Count && same.Count < 3; i++) if (Save.items[i].rune && Save.items[i].rarity == r) same.Add(i);
            // Legendary cannot be raised further, and the fusion costs 200 gold.
            bool ok = same.Count == 3 && r < Rarity.Legendary && Save.gold >= 200;
            Gui.Text(new Rect(x, p.y + 250, 380, 30), RarityNames[(int)r] + ": " + same.Count + "/3", 18, RarityCol[(int)r], TextAnchor.UpperLeft, 1);
            if (Gui.Button(new Rect(x, p.y + 300, 380, 52), ok ? "FUNDIR" : "Precisa de 3 runas e 200 ouro", ok ? Gui.Accent : Gui.PanelLight, 18) && ok)
            {
                int lv = 0;
                // Removes from the highest index down so the earlier indices in same stay valid.
                // The new rune's level is the highest of the three.
                for (int k = same.Count - 1; k >= 0; k--) { lv = Mathf.Max(lv, Save.items[same[k]].level); Save.items.RemoveAt(same[k]); }
                Save.gold -= 200;
                // The new rune has the next rarity up, and its element and name come from the
                // chosen element.
                Item nr = ItemGen.Rune(rng, lv, r + 1);
                nr.element = runeElement;
                nr.name = "Runa de " + ElementNames[runeElement];
                Save.AddItem(nr);
                runeFuseSel = -1;
                Sfx.Play(Snd.Rune, 0.9f, 1f);
                Fx.Banner("RUNA FUNDIDA", nr.name + "  •  " + RarityNames[(int)nr.rarity], RarityCol[(int)nr.rarity], 2.4f);
                WorldSave.Save();
            }
        }
    }
}
