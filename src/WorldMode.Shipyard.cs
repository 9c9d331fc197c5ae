/*
 * Builds a ship-painting workshop beside the first dock of realm 0 and runs its paint panel, and
 * also opens, turns and closes the wardrobe fitting view. BuildShipyard picks a flat, walkable
 * spot and places voxel props there, plus an NPC whose dialog leads to OpenShipyard and an
 * interactable that opens it directly. OpenShipyard seeds yardPending from the saved look, and
 * DrawShipyard, YardSwatches and YardChoices edit yardPending in place on every GUI pass. Only the
 * paint button writes the pending look back through SetShipLook, charging gold for each changed
 * slot. OpenWardrobeTab stores the camera distance in wardrobeDist, UpdateWardrobeSpin locks the
 * player's facing while the wardrobe is open, and CloseWardrobe restores the distance and saves.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ============================================================================================
        // === OFICINA NAVAL: o Mestre Naval Bento pinta os navios =====================================
        // Casco, velas, faixas, bandeira, um EMBLEMA bordado nas velas e a figura de proa do galeão.
        void BuildShipyard()
        {
            // Nothing is built without a generator, outside realm 0, or when there are no docks;
            // only the first dock is used.
            if (gen == null || gen.realm != 0 || gen.docks.Count == 0) return;
            Dock dock = gen.docks[0];
            // Spot offsets are measured in this frame: tangent is the flattened, normalized
            // negation of dock.land, and inl is perpendicular to it on the horizontal plane.
            Vector3 tangent = Combat.Flat(-dock.land).normalized, inl = Vector3.Cross(Vector3.up, tangent);
            // acha o lugar mais plano (e todo caminhavel) numa grade de vagas perto da doca pra Oficina
            Vector2[] spots = {
                new Vector2(11, 9), new Vector2(11, -10), new Vector2(15, 8), new Vector2(15, -8),
                new Vector2(8, 11), new Vector2(8, -12), new Vector2(19, 3), new Vector2(19, -4), new Vector2(23, 8),
            };
            // The first spot is the default, so a position exists even when every candidate fails
            // the walkability test.
            Vector3 ownerPos = dock.land + tangent * 11 + inl * 9; float bestDiff = float.MaxValue;
            // Each candidate is sampled on a 3x3 grid spaced 2.6 along tangent and 3.4 along inl,
            // and is rejected if any sample cell is not walkable. Otherwise its score is the sum
            // of absolute height differences from its centre, and the lowest score wins; because
            // the test is >=, a tie keeps the earlier spot.
            foreach (var s in spots)
            {
                Vector3 ppos = dock.land + tangent * s.x + inl * s.y;
                float bg = gen.Ground(ppos.x, ppos.z); float diff = 0;
                bool clear = true;
                for (int a = -1; a <= 1 && clear; a++) for (int b = -1; b <= 1 && clear; b++)
                {
                    Vector3 check = ppos + tangent * (a * 2.6f) + inl * (b * 3.4f);
                    // break only leaves the inner loop; clearing the flag, which both loop
                    // conditions test, also ends the outer loop, and the partial diff is then
                    // discarded.
                    if (!gen.Walkable(Mathf.FloorToInt(check.x), Mathf.FloorToInt(check.z))) { clear = false; break; }
                    diff += Mathf.Abs(gen.Ground(check.x, check.z) - bg);
                }
                if (!clear || diff >= bestDiff) continue;
                bestDiff = diff; ownerPos = ppos;
            }
            // Only x and z came from the search, so the height is snapped to the ground here.
            ownerPos.y = gen.Ground(ownerPos.x, ownerPos.z);
            // yardPos keeps the chosen ground position of the workshop.
            yardPos = ownerPos;
            var holder = new GameObject("OficinaNaval").transform; holder.SetParent(root, false);
            holder.position = ownerPos;
            // Local +z points along -tangent, so the negative-z side, where the plaque, NPC and
            // interaction point sit, faces along +tangent.
            holder.rotation = Quaternion.LookRotation(-tangent);
            Color dark = C("8a6040"), lit = C(""), board = C("b08050");
            // piso da doca + frisos + quatro pilares de canto com colisao
            VoxelFactory.Cube(holder, new Vector3(0, 0.12f, 0), new Vector3(8, 0.24f, 6), board, false, true);
            // Seven thin strips at a 1.14 spacing run from x -3.4 to 3.44 across the 8-wide floor.
            for (int i = 0; i < 7; i++) VoxelFactory.Cube(holder, new Vector3(-3.4f + i * 1.14f, 0.25f, 0), new Vector3(0.05f, 0.02f, 6), lit, false, false, false);
            foreach (float sx in new[] { -3.7f, 3.7f }) foreach (float sz in new[] { -2.7f, 2.7f })
                    VoxelFactory.Cube(holder, new Vector3(sx, 1.9f, sz), new Vector3(0.32f, 3.6f, 0.32f), lit, false, true);
            // telhado de tabuas alternadas
            for (int bc = 0; bc < 8; bc++) VoxelFactory.Cube(holder, new Vector3(-3.5f + bc * 1.0f, 3.85f + (bc % 2) * 0.02f, 0), new Vector3(1.0f, 0.14f, 6.6f), bc % 2 == 0 ? C("f2ece0") : C(""), false, false);
            // faixa dourada na frente do telhado
            VoxelFactory.Cube(holder, new Vector3(0, 3.7f, -3.2f), new Vector3(8.2f, 0.4f, 0.12f), C("d9b75a"), false, false);
            // placa da entrada com o emblema da ancora
            var plaque = VoxelFactory.Pivot(holder, new Vector3(0, 4.45f, -3.25f), "Placa");
            // Backing board of the plaque; the emblem cells below sit just in front of it.
            VoxelFactory.Cube(plaque, Vector3.zero, new Vector3(2.6f, 0.9f, 0.12f), dark);
            // Entry 3 of ShipEmblems is read as seven rows of at least seven characters each.
            string[] anchorEmblem = ShipEmblems[3];
            // Every '#' becomes a 0.1 cube: column t maps to x (t-3)*0.1, spanning -0.3..0.3, and
            // row 0 is the top at y 0.3. A z of -0.08 puts the cells just past the board's front
            // face at -0.06.
            for (int by = 0; by < 7; by++) for (int t = 0; t < 7; t++) if (anchorEmblem[by][t] == '#')
                        VoxelFactory.Cube(plaque, new Vector3((t - 3) * 0.1f, (3 - by) * 0.1f, -0.08f), new Vector3(0.1f, 0.1f, 0.04f), C(""), true, false);
            // casco de navio no estaleiro: trilhos, quilha, convés, tábuas e faixa vermelha
            var hull = VoxelFactory.Pivot(holder, new Vector3(-0.6f, 0.25f, 0.6f), "Casco");
            // Turning the pivot 90 degrees makes the hull's length, its local z, run along the
            // holder's x.
            hull.localRotation = Quaternion.Euler(0, 90f, 0);
            // Two rails at z ±1.4 sit under the hull's sides.
            foreach (float lx in new[] { -1.4f, 1.4f })
                VoxelFactory.Cube(hull, new Vector3(0, 0.30f, lx), new Vector3(1.8f, 0.6f, 0.3f), lit, false, true);
            // Keel, then the wider deck above it, then a short block at the z 2.3 end.
            VoxelFactory.Cube(hull, new Vector3(0f, 0.8f, 0), new Vector3(1.2f, 0.4f, 3.6f), C(""), false, false);
            VoxelFactory.Cube(hull, new Vector3(0f, 1.2f, 0), new Vector3(1.8f, 0.45f, 4.2f), C(""), false, false);
            VoxelFactory.Cube(hull, new Vector3(0f, 1.2f, 2.3f), new Vector3(1.0f, 0.45f, 0.6f), C(""), false, false);
            // Five planks spaced 0.8 apart run from z -1.6 to 1.6 across the deck top.
            for (int tr = 0; tr < 5; tr++)
                VoxelFactory.Cube(hull, new Vector3(0f, 1.48f, -1.6f + tr * 0.8f), new Vector3(1.9f, 0.08f, 0.12f), lit, false, false);
            // At x 0.92 the stripe sits just outside the deck's 0.9 half-width, so it shows on the
            // side.
            VoxelFactory.Cube(hull, new Vector3(0.92f, 1.15f, 0.4f), new Vector3(0.04f, 0.2f, 2.2f), C("b8322f"), false, false);
            // balcão com os potes de tinta
            VoxelFactory.Cube(holder, new Vector3(2.6f, 0.75f, 1.6f), new Vector3(1.8f, 0.1f, 1f), dark, false, true);
            foreach (float kx in new[] { 1.85f, 3.35f }) VoxelFactory.Cube(holder, new Vector3(kx, 0.45f, 1.6f), new Vector3(0.12f, 0.5f, 0.8f), lit, false, false);
            // Six lid colours, one per paint pot.
            string[] mcol = { "b8322f", "3d6fb5", "ffd34d", "2f8a5a", "f2ece0", "6a3a8a" };
            for (int i = 0; i < mcol.Length; i++)
            {
                // i % 3 picks the column and i / 3 the row, giving a 3x2 grid; for example, i = 4
                // gives bx 2.4, cz 1.85.
                float bx = 1.9f + (i % 3) * 0.5f, cz = 1.4f + (i / 3) * 0.45f;
                VoxelFactory.Cube(holder, new Vector3(bx, 0.95f, cz), new Vector3(0.28f, 0.3f, 0.28f), C(""));
                // The pot body's top is at 0.95 + 0.15 = 1.1, so the lid at 1.11 rests just on it.
                VoxelFactory.Cube(holder, new Vector3(bx, 1.11f, cz), new Vector3(0.24f, 0.03f, 0.24f), C(mcol[i]), true, false);
            }
            VoxelFactory.Cube(holder, new Vector3(2.8f, 0.4f, -1.6f), new Vector3(0.9f, 0.3f, 0.9f), C("c8a070"), false, false); // baú
            VoxelFactory.Cube(holder, new Vector3(2.8f, 0.58f, -1.6f), new Vector3(0.4f, 0.06f, 0.4f), dark);
            VoxelFactory.Cube(holder, new Vector3(1.6f, 0.4f, -2.1f), new Vector3(1.4f, 0.3f, 0.8f), C("f2ece0"), false, false); // banco
            VoxelFactory.Cube(holder, new Vector3(1.6f, 0.62f, -2.1f), new Vector3(1.3f, 0.14f, 0.7f), C("e8402a"), false, false);
            foreach (float sz in new[] { -2.2f, -1.2f }) VoxelFactory.Cube(holder, new Vector3(-3.1f, 0.75f, sz), new Vector3(0.75f, 1f, 0.75f), C(""), false, true); // barris
            // The light takes a world position, so the local point is converted through holder
            // first.
            AddNightLight(holder.TransformPoint(new Vector3(0, 3.2f, -2.0f)), C("ffe0a0"), 10f, 1.1f);
            VoxelFactory.Cube(holder, new Vector3(3.7f, 3, -2.95f), new Vector3(0.35f, 0.4f, 0.35f), C(""), true, false);
            VoxelFactory.Cube(holder, new Vector3(-3.7f, 3, -2.95f), new Vector3(0.35f, 0.4f, 0.35f), C(""), true, false);
            // z -3.9 lies beyond the floor's front edge at -3, so the NPC stands outside the
            // workshop.
            Vector3 ownerFoot = holder.TransformPoint(new Vector3(1.2f, 0.25f, -3.9f));
            // Talking to this NPC runs OpenShipyardDialog, which can lead on to OpenShipyard.
            MakeNpc("Mestre Naval Bento", "Oficina Naval", ownerFoot, new CharacterLook { gender = 0, hairStyle = 1, skin = 3, eyeStyle = 1, outfitStyle = 14, accessory = 10, hairO = C(""), outfitO = C(""), accentO = C("d9b75a"), eyeO = C("") }, OpenShipyardDialog);
            // This interactable skips the dialog and opens the paint panel directly within a 2.4
            // radius.
            interactables.Add(new Interactable { pos = holder.TransformPoint(new Vector3(-1.5f, 0.25f, -3.4f)), radius = 2.4f, prompt = "Personalizar navios", use = OpenShipyard });
        }
        void OpenShipyardDialog()
        {
            var d = new Dialog { title = "Mestre Naval Bento  -  Oficina Naval", color = C("d9b75a") };
            d.text = "Ahoy! Aqui a gente deixa o seu navio com a sua cara: casco, velas, faixas, bandeira, um emblema bordado nas velas e até uma figura de proa para o galeão. Todo mundo no mar vai reconhecer o seu navio de longe!";
            // The dialog is closed before the panel opens, so the two do not show together.
            d.Add("Personalizar meus navios", () => { Close(); OpenShipyard(); });
            d.Add("Fechar", Close);
            dialog = d;
        }
        // === a oficina: previa do navio + opcoes de pintura ===
        void OpenShipyard()
        {
            // At least one ship must be owned, otherwise a toast is shown and no panel opens.
            if (!Save.hasBoat && !Save.hasGalleon) { Toast("Você ainda não tem um navio", "compre um veleiro com a Capitã Mara", C("")); return; }
            // Every other panel flag is cleared, so the shipyard is the only one showing.
            showShipyard = true; showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = false;
            // && binds tighter than ||, so this reads (hasGalleon && shipType == 1) || !hasBoat.
            // For example, owning both with shipType 0 selects type 0, and owning only the galleon
            // selects type 1.
            yardType = Save.hasGalleon && Save.shipType == 1 || !Save.hasBoat ? 1 : 0;
            // yardPending is the working look that the controls edit; the saved look is fetched
            // again for each comparison.
            yardPending = ShipLook(yardType);
            Sfx.Play(Snd.Click, 0.6f, 0.9f);
        }
        /// <summary>
        /// The price is charged once per changed slot, not once per visit.
        /// </summary>
        static int ShipyardPrice(int type) { return type == 1 ? 500 : 200; }
        void DrawShipyard()
        {
            // A 1280x860 panel centred horizontally on Gui.W.
            Rect p = new Rect(Gui.W / 2f - 640, 80, 1280, 860);
            Color gold = C("d9b75a");
            Gui.Box(p, new Color(0.05f, 0.06f, 0.10f, 0.97f), gold);
            Gui.Text(new Rect(p.x + 30, p.y + 16, 700, 44), "OFICINA NAVAL", 36, C(""), TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(p.x + 30, p.y + 62, 900, 24), yardType == 1 ? "Escolha as cores e os detalhes. Cada mudança no galeão custa 500 de ouro." : "Escolha as cores e os detalhes. Cada mudança no veleiro custa 200 de ouro.", 16, new Color(1, 1, 1, 0.6f));
            // Returning right away means nothing else is drawn or applied on the pass that closes
            // the panel.
            if (Gui.Button(new Rect(p.xMax - 200, p.y + 18, 170, 44), "FECHAR", Gui.PanelLight, 18)) { showShipyard = false; return; }
            // seletor de navio (quem nao comprou fica apagado, so de vitrine)
            float x = p.x + 30f;
            // Tab 0 is the sailboat and tab 1 the galleon; an unowned type is drawn dimmed with no
            // button, so it cannot be selected.
            for (int t = 0; t < 2; t++)
            {
                bool owns = t == 0 ? Save.hasBoat : Save.hasGalleon;
                Rect tb = new Rect(x + t * 190, p.y + 100, 180, 44);
                if (!owns) { Gui.RoundRect(tb, new Color(1, 1, 1, 0.04f), 10); Gui.Text(tb, t == 0 ? "VELEIRO" : "GALEÃO", 14, new Color(1, 1, 1, 0.25f), TextAnchor.MiddleCenter); continue; }
                // Switching type discards unsaved edits by reloading the pending look for the new
                // type.
                if (Gui.Button(tb, t == 0 ? "VELEIRO" : "GALEÃO", yardType == t ? new Color(0.25f, 0.45f, 0.8f) : Gui.PanelLight, 18, yardType == t) && yardType != t) { yardType = t; yardPending = ShipLook(t); }
            }
            // Guards the controls and the preview against a pending look that was never set.
            if (yardPending == null) yardPending = ShipLook(yardType);
            // preview do navio com a pintura escolhida
            Rect pv = new Rect(p.x + 30, p.y + 160, 560, 520);
            DrawShipPreview(pv, yardType, yardPending);
            // OPCOES (lado direito): 4 paletas de cor + emblema (+ figura de proa no galeao). "orig" eh
            // a cor de fabrica, o emblema "nenhum" tira o desenho.
            float ox = pv.xMax + 30, ow = p.xMax - 30 - ox;
            float yy = p.y + 100;
            // Each helper returns the y below its block, so the sections stack. The per-type
            // default colours match those passed in DrawShipPreview, so the swatches and the
            // preview agree.
            yy = YardSwatches(new Rect(ox, yy, ow, 0), "Casco", HullPal, HullNames, 0, yardType == 1 ? "6b3f24" : "8a5a32");
            yy = YardSwatches(new Rect(ox, yy, ow, 0), "Velas", SailPal, SailNames, 1, yardType == 1 ? "f2ece0" : "f8f4ec");
            yy = YardSwatches(new Rect(ox, yy, ow, 0), "Faixa e detalhes", TrimPal, TrimNames, 2, yardType == 1 ? "a8322f" : "d9b75a");
            // The flag shares the trim palette and names but has its own slot, 3.
            yy = YardSwatches(new Rect(ox, yy, ow, 0), "Bandeira", TrimPal, TrimNames, 3, yardType == 1 ? "a8322f" : "d9433f");
            yy = YardChoices(new Rect(ox, yy, ow, 0), "Emblema das velas", EmblemShipNames, 4);
            // Slot 5, the figurehead, is offered only for the galleon; the sailboat keeps whatever
            // that slot holds.
            if (yardType == 1) yy = YardChoices(new Rect(ox, yy, ow, 0), "Figura de proa", FigureNames, 5);
            // rodape: custo por mudanca + pintar aplica, salva e reconstroi o navio (a bordo, fica
            // pra proxima vez que voce chamar o navio)
            var cur = ShipLook(yardType);
            // Counts the slots that differ from the saved look. For example, changing the hull and
            // sails on the galleon gives diffs 2 and a cost of 2 * 500 = 1000.
            int diffs = 0; for (int t = 0; t < ShipLookN; t++) if (cur[t] != yardPending[t]) diffs++;
            int cost = diffs * ShipyardPrice(yardType);
            Rect bar = new Rect(p.x + 30, p.yMax - 150, p.width - 60, 120);
            Gui.RoundRect(bar, new Color(1, 1, 1, 0.04f), 12);
            Gui.Text(new Rect(bar.x + 20, bar.y + 14, 600, 30), diffs == 0 ? "Nenhuma mudança" : diffs == 1 ? "1 mudança" : "Mudanças: " + diffs, 20, Color.white);
            Gui.Gold(new Rect(bar.x + 20, bar.y + 52, 300, 40), cost, 26, TextAnchor.UpperLeft);
            Gui.Text(new Rect(bar.x + 20, bar.y + 88, 120, 22), "Seu ouro:", 14, new Color(1, 1, 1, 0.5f));
            Gui.Text(new Rect(bar.x + 120, bar.y + 88, 300, 22), Save.gold.ToString("N0"), 14, new Color(1, 1, 1, 0.5f));
            // Undo reloads the saved look, which drops all pending changes.
            if (Gui.Button(new Rect(bar.xMax - 560, bar.y + 30, 240, 60), "DESFAZER", Gui.PanelLight, 20)) yardPending = ShipLook(yardType);
            // Painting needs at least one change and enough gold for all of them.
            bool canPaint = diffs > 0 && Save.gold >= cost;
            // With no changes the label stays normal but the button is grey, and a click does
            // nothing unless canPaint holds.
            if (Gui.Button(new Rect(bar.xMax - 300, bar.y + 30, 280, 60), canPaint ? "PINTAR O NAVIO" : diffs == 0 ? "PINTAR O NAVIO" : "OURO INSUFICIENTE", canPaint ? new Color(0.20f, 0.60f, 0.35f) : new Color(0.3f, 0.3f, 0.35f), 20) && canPaint)
            {
                Save.gold -= cost;
                // A clone is stored so later edits to yardPending cannot change the saved array.
                SetShipLook(yardType, (int[])yardPending.Clone());
                // If the painted type is the current ship, the ship exists and the player is
                // ashore, it is rebuilt at once; position, rotation and active state are read
                // first and reapplied afterwards.
                if (yardType == CurShipType && boat != null && !onBoat) { var pos = boat.position; var rot = boat.rotation; bool was = boat.gameObject.activeSelf; BuildBoat(); boat.position = pos; boat.rotation = rot; boat.gameObject.SetActive(was); }
                else if (yardType == CurShipType && onBoat) Toast("Pintura agendada", "o navio fica pronto na próxima vez que você chamar", gold);
                Sfx.Play(Snd.Coin, 0.8f, 1f); Sfx.Play(Snd.Anvil, 0.6f, 1.1f);
                Toast("Navio personalizado!", yardType == 1 ? "o galeão está de cara nova" : "o veleiro está de cara nova", gold);
                // Gold and the new look are persisted right after payment.
                WorldSave.Save();
            }
        }
        // uma fileira de bolinhas de cor (a borda clara mostra a atual) + o nome da escolha
        float YardSwatches(Rect at, string title, string[] pal, string[] names, int slot, string orig)
        {
            // The name is indexed by the slot's pending value, so that value must be a valid index
            // into names.
            Gui.Text(new Rect(at.x, at.y, 200, 24), title, 17, C(""));
            Gui.Text(new Rect(at.x + 200, at.y, at.width - 200, 24), names[yardPending[slot]], 17, Color.white);
            // Swatches are 46 wide with gaps of 8, so swatch t starts at at.x + t * 54.
            float sz = 46, gp = 8;
            var evn = Event.current;
            for (int t = 0; t < pal.Length; t++)
            {
                Rect sw = new Rect(at.x + t * (sz + gp), at.y + 28, sz, sz);
                // hot marks the chosen swatch and hov the one under the mouse; the ring colour
                // follows that priority.
                bool hot = yardPending[slot] == t; bool hov = sw.Contains(evn.mousePosition);
                Gui.RoundRect(new Rect(sw.x - 3, sw.y - 3, sw.width + 6, sw.height + 6), hot ? Color.white : (hov ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 0.08f)), 9);
                Gui.RoundRect(sw, PalC(pal, t, orig), 7);
                if (t == 0) Gui.Text(sw, "orig", 11, Color.white, TextAnchor.MiddleCenter, 1);
                // Only a left-button MouseDown inside a swatch selects it, and evn.Use() consumes
                // the event so later controls ignore it.
                if (hov && evn.type == EventType.MouseDown && evn.button == 0) { yardPending[slot] = t; Sfx.Play(Snd.Click, 0.4f, 1.2f); evn.Use(); }
            }
            // The block height is 28 + 46 + 20 = 94.
            return at.y + 28 + sz + 20;
        }
        // escolha por nomes (emblema e figura de proa), 5 por fileira
        float YardChoices(Rect at, string title, string[] names, int slot)
        {
            Gui.Text(new Rect(at.x, at.y, at.width, 24), title, 17, C(""));
            // Button width is (width - 32) / 5, leaving four 8-pixel gaps in each row of five.
            int perRow = 5; float w = (at.width - (perRow - 1) * 8) / perRow, h = 36;
            for (int t = 0; t < names.Length; t++)
                if (Gui.Button(new Rect(at.x + (t % perRow) * (w + 8), at.y + 28 + (t / perRow) * (h + 8), w, h), names[t], yardPending[slot] == t ? new Color(0.25f, 0.45f, 0.8f) : Gui.PanelLight, 15, yardPending[slot] == t)) yardPending[slot] = t;
            // Ceiling division: for example, 7 names give 2 rows.
            int rows = (names.Length + perRow - 1) / perRow;
            return at.y + 28 + rows * (h + 8) + 14;
        }

        // === DESENHA o navio na tela (casco + velas + faixas + emblemas + figura de proa) ===========
        void DrawShipPreview(Rect pv, int type, int[] look)
        {
            Gui.RoundRect(pv, C(""), 14); // mar
            Gui.Rect(new Rect(pv.x, pv.y + pv.height * 0.72f, pv.width, pv.height * 0.28f - 14), C("")); // agua
            Gui.RoundRect(new Rect(pv.x, pv.yMax - 28, pv.width, 28), C(""), 14); // fundo
            float tt = Time.unscaledTime;
            // Nine wave dashes sit in three rows, each swaying by its own sine phase; unscaled
            // time keeps them moving even when timeScale is 0.
            for (int i = 0; i < 9; i++) Gui.Rect(new Rect(pv.x + 20 + i * 62 + Mathf.Sin(tt + i) * 6, pv.y + pv.height * 0.72f + 10 + (i % 3) * 22, 30, 4), new Color(1, 1, 1, 0.5f));
            bool galeao = type == 1;
            // The colours use the same per-type defaults as the swatch rows.
            Color hull = PalC(HullPal, look[0], galeao ? "6b3f24" : "8a5a32");
            // The shaded hull tone is 30% of the way to black.
            Color hullSd = Color.Lerp(hull, Color.black, 0.3f);
            Color sail = PalC(SailPal, look[1], galeao ? "f2ece0" : "f8f4ec");
            Color trim = PalC(TrimPal, look[2], galeao ? "a8322f" : "d9b75a");
            Color flag = PalC(TrimPal, look[3], galeao ? "a8322f" : "d9433f");
            // The whole ship rocks up and down by ±3 pixels.
            float rock = Mathf.Sin(tt * 1.4f) * 3f;
            float cx = pv.center.x, baseY = pv.y + pv.height * 0.72f + rock;
            // Hull width and height in pixels are larger for the galleon.
            float hw = galeao ? 430 : 300, hh = galeao ? 70 : 52;
            // casco em faixas que afinam pra baixo
            for (int r = 0; r < 4; r++) { // as duas faixas de baixo mais escuras
                // Each lower band starts 0.6*cut further right and is 1.6*cut narrower; for
                // example, galleon band 2 has cut 44, so it shifts 26.4 and loses 70.4 of width.
                float cut = r * (galeao ? 22 : 16);
                Gui.Rect(new Rect(cx - hw / 2 + cut * 0.6f, baseY - hh + r * (hh / 4), hw - cut * 1.6f, hh / 4 + 1), r >= 2 ? hullSd : hull);
            }
            // The rail overhangs the hull's right end by 30 on the galleon and 16 on the sailboat.
            Gui.Rect(new Rect(cx - hw / 2, baseY - hh - 6, hw + (galeao ? 30 : 16), 8), trim); // amurada
            if (galeao)
            {
                Gui.Rect(new Rect(cx - hw / 2, baseY - hh * 0.55f, hw - 30, 7), trim);
                // Seven portholes 50 apart, starting 40 in from the hull's left edge.
                for (int i = 0; i < 7; i++) Gui.Rect(new Rect(cx - hw / 2 + 40 + i * 50, baseY - hh * 0.42f, 12, 12), C("")); // escotilhas
                // castelo de popa com janelas + gurupés na proa
                Gui.Rect(new Rect(cx - hw / 2 - 4, baseY - hh - 50, 110, 46), hull);
                Gui.Rect(new Rect(cx - hw / 2 - 4, baseY - hh - 52, 114, 6), trim);
                for (int i = 0; i < 3; i++) Gui.Rect(new Rect(cx - hw / 2 + 10 + i * 32, baseY - hh - 38, 16, 14), C(""));
                Gui.Rect(new Rect(cx + hw / 2 + 10, baseY - hh - 16, 90, 6), hullSd);
                // No figurehead is drawn for 0; values 1 to 3 pick fixed colours and any higher
                // value uses the trim colour.
                if (look[5] > 0) Gui.RoundRect(new Rect(cx + hw / 2 + 6, baseY - hh + 4, 26, 26), look[5] == 1 ? C("") : look[5] == 2 ? C("") : look[5] == 3 ? C("") : trim, 8); // figura de proa
            }
            else
            {
                Gui.Rect(new Rect(cx - hw / 2 + 30, baseY - hh - 40, 80, 34), C("f2ece0")); // camarote
                Gui.Rect(new Rect(cx - hw / 2 + 24, baseY - hh - 46, 92, 8), trim);
            }
            // mastros + velas + emblemas
            float[] xs = galeao ? new float[] { -110, 20, 140 } : new float[] { 20 };
            float[] hs = galeao ? new float[] { 250, 300, 230 } : new float[] { 240 };
            // An emblem of 0 or one outside ShipEmblems gives null, and each sail then gets a
            // plain trim-coloured square instead.
            string[] tok = look[4] > 0 && look[4] < ShipEmblems.Length ? ShipEmblems[look[4]] : null;
            for (int m = 0; m < xs.Length; m++)
            {
                float mx = cx + xs[m];
                Gui.Rect(new Rect(mx - 4, baseY - hh - hs[m], 8, hs[m]), hullSd); // mastro
                // The sail covers 48% of the mast height and starts 85% of the way up.
                float sw = galeao ? 110 : 130, sh = hs[m] * 0.48f, topY = baseY - hh - hs[m] * 0.85f;
                // Each mast uses its index as a phase offset, so the sails do not move together.
                float sway = Mathf.Sin(tt * 2f + m) * 3f;
                for (int r = 0; r < 4; r++) // vela em faixas balançando com o vento
                {
                    // Even and odd bands shift in opposite directions by 0.4 of the sway.
                    Gui.Rect(new Rect(mx - sw / 2 + (r % 2 == 0 ? sway : -sway) * 0.4f, topY + r * (sh / 4), sw, sh / 4 + 1), r % 2 == 0 ? sail : Color.Lerp(sail, Color.black, 0.05f));
                }
                // For example, the sailboat's mast of 240 gives a sail height of 115.2 and a cell
                // of about 9.87, so the emblem is about 69 pixels wide.
                float cell = (sh * 0.6f) / 7; // emblema 7x7 bordado no meio da vela, ou um quadrado da cor da faixa
                if (tok != null)
                {
                    // The grid is centred by starting 3.5 cells left of and above the sail's
                    // middle; the extra 0.5 makes neighbouring cells overlap slightly.
                    for (int tr = 0; tr < 7; tr++) for (int t = 0; t < 7; t++) if (tok[tr][t] == '#') Gui.Rect(new Rect(mx - cell * 3.5f + t * cell, topY + sh / 2 - cell * 3.5f + tr * cell, cell + 0.5f, cell + 0.5f), trim);
                }
                else Gui.Rect(new Rect(mx - sh * 0.15f, topY + sh * 0.35f, sh * 0.3f, sh * 0.3f), trim);
                // BANDEIRA no topo do mastro, tremulando (a terceira faixa mais clara)
                float fw = galeao ? 46 : 34;
                // Four strips, each a quarter of the flag width, bob on sine waves with different
                // phases.
                for (int gl = 0; gl < 4; gl++)
                    Gui.Rect(new Rect(mx + 4 + gl * fw / 4, baseY - hh - hs[m] - 2 + Mathf.Sin(tt * 6 + gl) * 2, fw / 4 + 1, 22), gl == 2 ? Color.Lerp(flag, Color.white, 0.25f) : flag);
            }
        }

        // ============================================================================================
        // === ESTILISTA AURORA: muda o visual sem custo + loja de peças no guarda-roupa ===============
        void OpenBoutique()
        {
            // Both shop options clear the dialog and open the wardrobe, on tab 1 for the shop or
            // tab 0 for changing the look.
            var d = new Dialog { title = "Estilista Aurora", color = VoxelFactory.Hex("ff8fc0") };
            d.text = "Sou a estilista do reino! Mudo o visual do seu personagem quando quiser, sem custo.\n" +
                     "Peças novas da loja ficam liberadas também para a Arena. Algumas só se conquistam em batalha!";
            d.Add("Ver a loja", () => { dialog = null; OpenWardrobeTab(1); });
            d.Add("Mudar o visual", () => { dialog = null; OpenWardrobeTab(0); });
            d.Add("Fechar", Close);
            dialog = d;
        }
        /// <summary>
        /// Opens the wardrobe on tab 0, the look-change tab.
        /// </summary>
        void OpenWardrobe() { OpenWardrobeTab(0); }
        void OpenWardrobeTab(int tab)
        {
            // The hat shop flag is cleared each time the wardrobe opens.
            hatShop = false;
            wardrobeTab = tab;
            showWardrobe = true;
            // provador: aproxima a camera e vira o personagem de frente pra ela
            if (CameraRig.I != null) { wardrobeDist = CameraRig.I.followDist; CameraRig.I.followDist = 9f; }
            // Turns the player toward the camera, unless the two are almost level and the
            // horizontal direction is too short to normalize.
            if (player != null && Camera.main != null) { var tv = Combat.Flat(Camera.main.transform.position - player.transform.position); if (tv.sqrMagnitude > 0.01f) player.facing = tv.normalized; }
        }
        // ============================================================================================
        // === PROVADOR: com o guarda-roupa aberto o corpo gira (yaw) com o arrastar do mouse ou Q/E ===
        // ============================================================================================
        void UpdateWardrobeSpin()
        {
            if (player == null) return;
            // When the wardrobe is closed, the lock is undone once: facing is unlocked, the yaw
            // offset is zeroed and dragging stops.
            if (!showWardrobe) { if (wardrobeLocked) { player.lockFacing = false; player.modelYawOffset = 0; wardrobeLocked = false; wardrobeDrag = false; } return; }
            // On the first frame the wardrobe is open, the current facing is recorded and the yaw
            // starts at 0.
            if (!wardrobeLocked) { wardrobeLocked = true; wardrobeYaw = 0; wardrobeFacing = player.facing; }
            player.lockFacing = true;
            // arrastar com o botao esquerdo fora do painel gira o corpo; Q/E tambem
            float mx = InputUtil.MousePos().x / Mathf.Max(0.01f, Gui.Scale);
            // A drag only starts when the press lands right of x 736, outside the panel, so clicks
            // on the panel do not spin the body.
            if (InputUtil.MouseDown(0)) wardrobeDrag = mx > 736f;
            if (!InputUtil.MouseHeld(0)) wardrobeDrag = false;
            // Each pixel of mouse movement turns the body 0.45 degrees, and moving right gives a
            // negative yaw.
            if (wardrobeDrag) wardrobeYaw -= InputUtil.MouseDelta().x * 0.45f;
            // Q and E turn the body at 120 degrees per second of unscaled time, but only while no
            // GUI control has keyboard focus.
            if (UnityEngine.GUIUtility.keyboardControl == 0) { if (InputUtil.KeyHeld(KeyCode.Q)) wardrobeYaw += 120f * Time.unscaledDeltaTime; if (InputUtil.KeyHeld(KeyCode.E)) wardrobeYaw -= 120f * Time.unscaledDeltaTime; }
            // The stored facing is reapplied every frame so only the yaw offset changes the view.
            if (wardrobeFacing.sqrMagnitude > 0.01f) player.facing = wardrobeFacing;
            player.modelYawOffset = wardrobeYaw;
        }
        void CloseWardrobe()
        {
            showWardrobe = false;
            // The distance is restored only when a saved value exists; -1 then marks that nothing
            // is stored.
            if (CameraRig.I != null && wardrobeDist > 0) CameraRig.I.followDist = wardrobeDist;
            wardrobeDist = -1f;
            // salva o visual ao fechar
            Profile.Save(); WorldSave.Save();
        }
    }
}
