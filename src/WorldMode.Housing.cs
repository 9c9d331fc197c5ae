/*
 * Runs player housing on lots: it rebuilds each lot's visible content from its saved plot data,
 * drives the sign menus for buying and selling a lot, draws floating labels over nearby lots,
 * hides a house roof while the player stands inside, sells house projects and runs an in-lot build
 * mode. Each frame UpdateHousing toggles roofs, enters build mode on G, then calls UpdateBuild.
 * UpdateBuild snaps a ghost preview to a half-unit grid on the lot's ground plane, checks it, and
 * on click changes the PlotData and Save before calling RebuildLotContent. DrawBuildBar runs in
 * the GUI pass and stores the bar rectangle in buildUi, which UpdateBuild reads to ignore clicks
 * over the menu. HC and FlushRec let boxes be collected per parent in buildRec and merged into one
 * mesh instead of separate cubes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds a lot from scratch on every change: it drops the old content pivot and creates
        /// a new one, recolors the sign, builds the house if one is set and then spawns every valid
        /// item. The roof transform returned by BuildHouse is kept in lv.roof so UpdateHousing can
        /// hide it.
        /// </summary>
        void RebuildLotContent(LotView lv)
        {
            // Unity's Destroy is deferred to the end of the frame, so the old objects linger
            // briefly, but lv.content is repointed to the fresh pivot right away.
            if (lv.content != null) Destroy(lv.content.gameObject);
            lv.content = VoxelFactory.Pivot(lv.root, Vector3.zero, "Conteudo");
            // Cleared first so a lot without a house has no stale roof; UpdateHousing skips lots
            // whose roof is null.
            lv.roof = null;
            var d = lv.Data;
            // placa
            var quad = lv.root.Find("Placa/Quadro");
            // The sign uses one fixed color while the lot is for sale (no data) and another once
            // it is owned.
            if (quad != null) quad.GetComponent<MeshRenderer>().sharedMaterial =
                VoxelFactory.Lit(d == null ? C("8ae06a") : C(""));
            // An unowned lot keeps only the empty content pivot.
            if (d == null) return;
            // Only house indices 0 to 2 are built; -1 means the lot has no house.
            if (d.house >= 0 && d.house < 3)
            {
                var h = VoxelFactory.Pivot(lv.content, new Vector3(d.houseX, 0, d.houseZ), "Casa");
                h.localRotation = Quaternion.Euler(0, d.houseRot, 0);
                lv.roof = BuildHouse(h, d.house);
            }
            foreach (var it in d.items)
            {
                // Null entries and kinds outside BuildItems are skipped, so bad saved items are
                // ignored instead of throwing an index error.
                if (it == null || it.kind < 0 || it.kind >= BuildItems.Length) continue;
                // móveis e decoração de interior ficam apoiados no PISO da casa (y alto)
                var pivot = VoxelFactory.Pivot(lv.content, new Vector3(it.x, IsInterior(it.kind) ? HouseFloorY : 0, it.z), BuildItems[it.kind].name);
                pivot.localRotation = Quaternion.Euler(0, it.rot, 0);
                BuildItemModel(pivot, it.kind, true);
            }
        }

        // ----- menu do terreno (placa) -----
        void LotMenu(LotView lv)
        {
            // A null Data means nobody owns this lot, and the for-sale branch below handles it.
            var d = lv.Data;
            // Sky lots use their own price, and the same price drives both the purchase and the
            // half refund on sale.
            int price = lv.sky ? SkyLotPrice : LotPrice;
            if (d == null)
            {
                dialog = new Dialog { title = "Terreno à venda", color = C("8ae06a") };
                dialog.text = (lv.sky ? "Um terreno em Himmelstor, no reino dos céus." : "Um terreno numa zona segura, pronto para receber a sua casa.") +
                              "\nPreço: " + price.ToString("N0") + " de ouro.  Cada personagem pode ter um terreno.";
                // The warning only informs; the purchase callback checks again and blocks the buy.
                if (Save.plots.Count > 0) dialog.text += "\n<color=#ff8a80>Você já tem um terreno.</color>";
                dialog.Add("Comprar terreno", () =>
                {
                    dialog = null;
                    // Checked again inside the callback because gold and plots can change between
                    // opening the dialog and clicking. Any existing entry in Save.plots blocks the
                    // purchase.
                    if (Save.plots.Count > 0) { Toast("Você já tem um terreno", "venda o atual na placa dele primeiro", C("")); return; }
                    if (Save.gold < price) { Toast("Ouro insuficiente", "o terreno custa " + price.ToString("N0"), C("")); return; }
                    // Gold is taken before the plot is recorded, and both happen only after both
                    // checks pass.
                    Save.gold -= price;
                    // The new plot is tied to this lot by its key and owned by the current
                    // character name.
                    Save.plots.Add(new PlotData { key = lv.key, owner = Save.charName });
                    RebuildLotContent(lv);
                    Sfx.Play(Snd.Coin, 0.9f);
                    Fx.Banner("TERRENO COMPRADO", "aperte G dentro do terreno para construir", C(""), 2.6f);
                    using (NetSync.Local()) Fx.Ring(lv.c + Vector3.up * 0.1f, 2f, C(""), 40, 12f);
                    // The purchase is saved right away and does not wait for build mode.
                    WorldSave.Save();
                });
                dialog.Add("Fechar", Close);
                return;
            }
            // Owned branch: the title and text use the owner's name, and the text uses the house
            // name when a house is set.
            dialog = new Dialog { title = "Terreno de " + d.owner, color = C("") };
            dialog.text = d.house >= 0 ? "Aqui fica o(a) " + HouseNames[d.house] + " de " + d.owner + "." : "Terreno de " + d.owner + ", ainda sem casa.";
            // Editing is allowed to whoever CanEditPlot accepts, but only the exact owner name
            // below gets the sell option.
            if (CanEditPlot(d))
            {
                dialog.text += "\nNo modo construção dá para colocar a casa, árvores, jardim e decoração.";
                dialog.Add("Modo construção", () => { dialog = null; EnterBuild(lv); });
                if (d.owner == Save.charName)
                    dialog.Add("Vender terreno", () =>
                    {
                        var c = new Dialog { title = "Vender o terreno?", color = C("") };
                        // The refund is integer half the lot price, so a price of 5,001 refunds
                        // 2,500.
                        c.text = "Você recebe metade do valor de volta (" + (price / 2).ToString("N0") + " de ouro). A casa volta como projeto e os enfeites somem.";
                        c.Add("Vender", () =>
                        {
                            dialog = null;
                            // The built house goes back as one project of its type, while placed
                            // items are discarded with no refund.
                            if (d.house >= 0) Save.houseProjects[d.house]++;
                            // Removes this exact PlotData object from the character's plots, so
                            // the lot reads as unowned again.
                            Save.plots.Remove(d);
                            Save.gold += price / 2;
                            RebuildLotContent(lv);
                            Sfx.Play(Snd.Coin, 0.7f, 0.8f);
                            WorldSave.Save();
                        });
                        c.Add("Cancelar", Close);
                        // Replaces the open dialog with the confirmation, and Cancel closes it.
                        dialog = c;
                    });
            }
            dialog.Add("Fechar", Close);
        }

        // ----- detecção de terreno por posição -----
        LotView LotAt(Vector3 p, float pad = 0f)
        {
            // Square footprint test on x and z with half-size LotHalf plus pad, and a vertical
            // tolerance of 8 units. The first match in lotViews wins. If LotHalf were 6 with pad
            // 1, a point 6.9 units off-centre on x would still count.
            foreach (var lv in lotViews)
                if (Mathf.Abs(p.x - lv.c.x) < WorldGen.LotHalf + pad && Mathf.Abs(p.z - lv.c.z) < WorldGen.LotHalf + pad && Mathf.Abs(p.y - lv.c.y) < 8f) return lv;
            return null;
        }

        // rótulos de nome/dono em cima de cada terreno
        void DrawLotLabels()
        {
            // Labels need both the player and the camera; without either nothing is drawn.
            if (player == null || cam == null) return;
            Vector3 pp = player.transform.position;
            foreach (var lv in lotViews)
            {
                Vector3 w = lv.signPos + Vector3.up * 2.4f;
                float dist = (w - pp).magnitude;
                // Labels beyond 28 units are skipped entirely.
                if (dist > 28f) continue;
                Vector3 sp = cam.WorldToScreenPoint(w);
                // A negative z means the point is behind the camera, where the screen projection
                // would be mirrored.
                if (sp.z < 0) continue;
                // Screen coordinates start at the bottom left, but GUI coordinates start at the
                // top left and are divided by the GUI scale.
                float gx = sp.x / Gui.Scale, gy = (Screen.height - sp.y) / Gui.Scale;
                // Fully opaque up to 22 units, then fading out linearly to zero at 28; at 25 units
                // fade is (28-25)/6 = 0.5.
                float fade = Mathf.Clamp01((28f - dist) / 6f);
                var d = lv.Data;
                // "Mine" means editable by the player, which CanEditPlot decides; only the label
                // color depends on it.
                bool mine = d != null && CanEditPlot(d);
                string head = d == null ? "TERRENO À VENDA" : "TERRENO DE";
                string nameS = d == null ? (lv.sky ? SkyLotPrice : LotPrice).ToString("N0") + " ouro" : d.owner;
                Color col = d == null ? C("8ae06a") : (mine ? C("") : C(""));
                // Width grows with the text length: a 10-character name gives 10*9+40 = 130,
                // clamped between 120 and 280.
                float tw = Mathf.Clamp(nameS.Length * 9f + 40f, 120f, 280f);
                // The box sits 44 GUI units above the projected anchor and is centred horizontally
                // on it.
                var rr = new Rect(gx - tw / 2, gy - 44, tw, 40);
                Gui.RoundRect(rr, new Color(0.05f, 0.04f, 0.08f, 0.78f * fade), 9);
                Gui.RoundFrame(rr, new Color(col.r, col.g, col.b, 0.6f * fade), 1.2f, 9);
                Gui.Text(new Rect(rr.x, rr.y + 2, tw, 15), head, 10, new Color(0.85f, 0.85f, 0.9f, 0.85f * fade), TextAnchor.MiddleCenter);
                Gui.Text(new Rect(rr.x, rr.y + 15, tw, 24), nameS, 16, new Color(col.r, col.g, col.b, 1f * fade), TextAnchor.MiddleCenter, FontStyle.Bold);
            }
        }

        // esconde o telhado da casa enquanto o jogador está dentro dela — client-side
        void UpdateHousing(Vector3 pp)
        {
            foreach (var lv in lotViews)
            {
                // Lots without a built roof are skipped; lv.roof is set only by RebuildLotContent.
                if (lv.roof == null) continue;
                var d = lv.Data;
                if (d == null || d.house < 0) continue;
                // Moves the player position into the house's frame: it subtracts the house origin
                // (lot centre plus house offset), then undoes the house yaw so the footprint test
                // works on plain axes.
                Vector3 local = Quaternion.Euler(0, -d.houseRot, 0) * (pp - (lv.c + new Vector3(d.houseX, 0, d.houseZ)));
                Vector2 hs = HouseSize[d.house] * 0.5f;
                // Inside means within the half-size footprint and between 1 unit below and 9 units
                // above the house origin.
                bool on = Mathf.Abs(local.x) < hs.x && Mathf.Abs(local.z) < hs.y && local.y > -1f && local.y < 9f;
                // SetActive is only called when the roof's state is wrong, so the roof is hidden
                // while the player is inside and shown otherwise.
                if (lv.roof.gameObject.activeSelf == on) lv.roof.gameObject.SetActive(!on);
            }

            // G para entrar no modo construção (ou comprar/avisar na placa)
            if (buildLot == null && !InputLocked && InputUtil.KeyDown(KeyCode.G))
            {
                // A 1-unit pad lets the player press G while standing just outside the lot edge.
                var lv = LotAt(pp, 1f);
                if (lv != null)
                {
                    var d = lv.Data;
                    // Unowned and foreign lots only get a toast; only an editable lot enters build
                    // mode.
                    if (d == null) Toast("Terreno à venda", "compre na placa da frente", C("8ae06a"));
                    else if (!CanEditPlot(d)) Toast("Terreno de " + d.owner, "só o dono e a família podem construir", C(""));
                    else EnterBuild(lv);
                }
            }
            // Runs every frame and returns at once unless a lot is in build mode. On the frame G
            // enters build mode it runs too, which is why it compares against buildEnterFrame.
            UpdateBuild(pp);
        }

        // ----- Arquiteta Celina: venda de projetos de casa -----
        void OpenArchitectDialog()
        {
            dialog = new Dialog { title = "Arquiteta Celina  -  Projetos de Casa", color = C("8ad0ff") };
            dialog.text = "Olá! Eu desenho casas para qualquer terreno das zonas seguras: o anel de jardins da Árvore Mãe, Himmelstor e as capitais de Valhar." +
                          "\nCompre um terreno na placa dele, compre um projeto aqui e construa no modo construção (G dentro do terreno)." +
                          "\nSeus projetos: " + Save.houseProjects[0] + " Chalé  •  " + Save.houseProjects[1] + " Casa de Campo  •  " + Save.houseProjects[2] + " Mansão";
            // Three house types, indices 0 to 2, matching the house checks elsewhere.
            for (int t = 0; t < 3; t++)
            {
                // Copies the loop variable so each button's lambda keeps its own index instead of
                // sharing t.
                int k = t;
                dialog.Add(HouseNames[k] + "  (" + HousePrice[k].ToString("N0") + " ouro)", () =>
                {
                    if (Save.gold < HousePrice[k]) { Toast("Ouro insuficiente", HouseNames[k] + " custa " + HousePrice[k].ToString("N0"), C("")); return; }
                    Save.gold -= HousePrice[k];
                    Save.houseProjects[k]++;
                    Sfx.Play(Snd.Coin, 0.9f);
                    Toast("Projeto comprado: " + HouseNames[k], "construa no seu terreno (G)", C("8ad0ff"));
                    WorldSave.Save();
                    // Rebuilds the dialog after a purchase so the project counts in the text are
                    // current.
                    OpenArchitectDialog();
                });
            }
            dialog.Add("Fechar", Close);
        }

        // ----- modo construção dentro do terreno (Build mode) -----
        void EnterBuild(LotView lv)
        {
            // The frame number stops the same G press that entered build mode from also exiting it
            // in UpdateBuild.
            buildLot = lv; buildEnterFrame = Time.frameCount;
            // Starts on the house tab (category 0) only when the lot has no house. ghostKind -999
            // matches no kind, so the ghost is rebuilt on the first update.
            buildCat = (lv.Data != null && lv.Data.house < 0) ? 0 : 1; buildSel = 0; buildRot = 0f; ghostKind = -999;
            Sfx.Play(Snd.Click, 0.6f, 1.1f);
            Toast("Modo construção", "clique: colocar  •  botão direito: remover  •  Q/E: girar  •  G/Esc: sair", C(""));
        }
        void ExitBuild()
        {
            buildLot = null;
            // Only the Destroy depends on the null check; the reference and ghostKind are reset
            // either way.
            if (buildGhost != null) Destroy(buildGhost.gameObject); buildGhost = null; ghostKind = -999;
            // Placing items and houses during build mode is written to disk here when leaving, not
            // on each click.
            WorldSave.Save();
        }
        /// <summary>
        /// Category 0 encodes a house as a negative kind, -1 - buildSel, so house 0 is -1 and house
        /// 2 is -3. Other categories map buildSel to a BuildItems index through CatItems, clamped
        /// to the list.
        /// </summary>
        int SelectedKind() { return buildCat == 0 ? (-1 - buildSel) : CatItems(buildCat)[Mathf.Clamp(buildSel, 0, CatItems(buildCat).Count - 1)]; }

        /// <summary>
        /// Builds a new list on every call by scanning BuildItems, keeping BuildItems order; the
        /// bar index buildSel is a position in this list.
        /// </summary>
        static List<int> CatItems(int cat)
        {
            var l = new List<int>();
            for (int i = 0; i < BuildItems.Length; i++) if (BuildItems[i].cat == cat) l.Add(i);
            return l;
        }

        void UpdateBuild(Vector3 pp)
        {
            if (buildLot == null) return;
            var d = buildLot.Data;
            // Build mode ends when the plot vanishes or stops being editable, when the player is
            // missing or dead, or when LotAt with an 8-unit pad no longer returns this lot.
            if (d == null || !CanEditPlot(d) || player == null || !player.IsAlive || LotAt(pp, 8f) != buildLot) { ExitBuild(); return; }
            KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.15f;            // o mouse não mexe o cubo local
            // While a dialog, menu or chat is open the ghost is frozen and no keys or clicks are
            // handled.
            if (dialog != null || menuOpen || chatOpen) return;
            if (InputUtil.KeyDown(KeyCode.G) && Time.frameCount != buildEnterFrame) { ExitBuild(); return; }
            // Q/E: girar 90° (casa) ou 45° (enfeite)
            if (InputUtil.KeyDown(KeyCode.Q)) buildRot -= buildCat == 0 ? 90f : 45f;
            // buildRot is never wrapped, so it can grow past 360 or below 0; the 90/270 test
            // further down uses DeltaAngle to cope with that.
            if (InputUtil.KeyDown(KeyCode.E)) buildRot += buildCat == 0 ? 90f : 45f;
            // mouse no plano do chão do lote → posição na grade
            var cam = Camera.main; if (cam == null) return;
            Vector2 m = InputUtil.MousePos();
            Ray ray = cam.ScreenPointToRay(new Vector3(m.x, m.y, 0));
            // Horizontal plane at the lot centre's height; the cursor ray is intersected with it
            // to find the ground point.
            var plane = new Plane(Vector3.up, buildLot.c);
            if (!plane.Raycast(ray, out float dist)) return;
            Vector3 world = ray.GetPoint(dist);
            Vector3 local = world - buildLot.c;
            int kind = SelectedKind();
            // Half-extents of the footprint: houses use half their HouseSize, items use a square
            // of their radius.
            Vector2 half = kind < 0 ? HouseSize[-1 - kind] * 0.5f : Vector2.one * BuildItems[kind].radius;
            // True at 90 or 270 degrees, in any number of full turns, so -90 and 450 also match.
            bool rotN = Mathf.Abs(Mathf.DeltaAngle(buildRot, 90f)) < 1f || Mathf.Abs(Mathf.DeltaAngle(buildRot, 270f)) < 1f;
            // Only houses swap width and depth; at 45-degree steps items keep their square extent.
            if (kind < 0 && rotN) half = new Vector2(half.y, half.x);              // casa girada a 90°
            float area = WorldGen.LotHalf - 0.3f;
            // Rounds to the nearest 0.5 and then clamps so the footprint stays 0.3 units inside
            // the lot edge; 2.3 becomes Round(4.6)/2 = 2.5 before clamping.
            local.x = Mathf.Clamp(Mathf.Round(local.x * 2f) / 2f, -area + half.x, area - half.x);
            local.z = Mathf.Clamp(Mathf.Round(local.z * 2f) / 2f, -area + half.y, area - half.y);
            local.y = 0;
            // The snapped lot-local position is stored, y flattened to the lot plane.
            buildLocal = local;
            // validade
            ghostOk = true;
            if (kind < 0)
            {
                int h = -1 - kind;
                // A house needs an empty lot and at least one project of that type.
                if (d.house >= 0 || Save.houseProjects[h] <= 0) ghostOk = false;
            }
            else
            {
                // Items need enough gold for their full price.
                if (Save.gold < BuildItems[kind].price) ghostOk = false;
                if (IsInterior(kind))
                {   // móveis/decoração de interior só dentro da casa
                    // The negative pad shrinks the house footprint by 60% of the item radius, so
                    // interior pieces must sit well inside the walls.
                    if (d.house < 0 || !InsideHouse(d, local, -BuildItems[kind].radius * 0.6f)) ghostOk = false;
                }
                else if (d.house >= 0 && InsideHouse(d, local, 0.4f)) ghostOk = false;   // não encosta no piso da casa
                // No new items once the lot holds 120, whatever their type.
                if (d.items.Count >= 120) ghostOk = false;
            }
            // fantasma (recria quando troca o tipo)
            if (ghostKind != kind)
            {
                // The ghost is rebuilt from the real models only when the selected kind changes,
                // not every frame.
                if (buildGhost != null) Destroy(buildGhost.gameObject);
                buildGhost = VoxelFactory.Pivot(buildLot.root, Vector3.zero, "Fantasma");
                if (kind < 0) BuildHouse(buildGhost, -1 - kind);
                else BuildItemModel(buildGhost, kind, false);
                // Colliders and lights are stripped so the preview neither blocks anything nor
                // lights the scene.
                foreach (var col in buildGhost.GetComponentsInChildren<Collider>()) Destroy(col);
                foreach (var light in buildGhost.GetComponentsInChildren<Light>()) Destroy(light);
                ghostKind = kind;
            }
            // The two ghost materials are created once and shared by every later ghost; if
            // Sprites/Default is not found they fall back to the unlit base shader.
            if (ghostMatOk == null)
            {
                var sh = Shader.Find("Sprites/Default");
                // Render queue 3005 draws the ghost after the standard transparent queue (3000).
                ghostMatOk = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { color = new Color(0.5f, 1f, 0.6f, 0.45f), renderQueue = 3005 };
                ghostMatBad = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { color = new Color(1f, 0.4f, 0.35f, 0.45f), renderQueue = 3005 };
            }
            // Includes inactive children so every part of the model takes the ok or bad tint.
            foreach (var mr in buildGhost.GetComponentsInChildren<MeshRenderer>(true))
            { mr.sharedMaterial = ghostOk ? ghostMatOk : ghostMatBad; mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
            // Lifted 0.02 units to avoid flickering against the ground, and raised to the house
            // floor height for interior kinds.
            buildGhost.localPosition = local + Vector3.up * (0.02f + (IsInterior(kind) ? HouseFloorY : 0f));
            buildGhost.localRotation = Quaternion.Euler(0, buildRot, 0);
            // The ghost hides while the cursor is over the build bar whose rectangle DrawBuildBar
            // stored.
            buildGhost.gameObject.SetActive(!buildUi.Contains(GuiMouse()));     // some quando o mouse está sobre o menu
            // interação
            if (buildUi.Contains(GuiMouse())) return;                          // clique sobre o menu
            // Left click places when the spot is valid; otherwise it beeps and, in some cases,
            // explains why.
            if (InputUtil.MouseDown(0))
            {
                if (!ghostOk)
                {
                    Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                    // The inside-the-house hint shows only when gold suffices, so a gold shortfall
                    // gets just the beep; the house toast tells "lot already has a house" apart
                    // from "no project".
                    if (kind >= 0 && IsInterior(kind) && Save.gold >= BuildItems[kind].price) Toast("Só dentro da casa", "móveis e decoração de interior vão dentro da sua casa", C(""));
                    else if (kind < 0) Toast(d.house >= 0 ? "O terreno já tem uma casa" : "Sem projeto de " + HouseNames[-1 - kind], d.house >= 0 ? "remova a casa atual (botão direito) para trocar" : "compre com a Arquiteta Celina em Himmelstor", C(""));
                    return;
                }
                if (kind < 0)
                {
                    int h = -1 - kind;
                    // Spends one project and stores the snapped pose; the house takes the current
                    // build rotation.
                    Save.houseProjects[h]--; d.house = h; d.houseX = local.x; d.houseZ = local.z; d.houseRot = buildRot;
                    // enfeites de fora que ficam embaixo da casa são removidos
                    d.items.RemoveAll(i => !IsInterior(i.kind) && InsideHouse(d, new Vector3(i.x, 0, i.z), 0.2f));
                    Sfx.Play(Snd.Anvil, 0.8f, 0.9f);
                    Fx.Banner(HouseNames[h].ToUpperInvariant() + " CONSTRUÍDO(A)!", "bem-vindo ao seu lar", C(""), 2.4f);
                }
                else
                {
                    Save.gold -= BuildItems[kind].price;
                    d.items.Add(new PlotItem { kind = kind, x = local.x, z = local.z, rot = buildRot });
                    Sfx.Play(Snd.Land, 0.6f, 1.2f);
                }
                // The burst position is the lot centre plus the snapped offset, slightly above the
                // ground.
                using (NetSync.Local()) Fx.Burst(buildLot.c + local + Vector3.up * 0.3f, C(""), 12, 4f, 0.12f, 0.5f, 3f, 0.6f);
                // The lot is rebuilt from the changed data, but the save to disk waits until
                // ExitBuild.
                RebuildLotContent(buildLot);
                return;
            }
            if (InputUtil.MouseDown(1))
            {
                // remover o enfeite/móvel mais perto do cursor
                float best = 1.6f; int bi = -1;
                // Finds the item nearest the raw, unsnapped cursor point in x and z, within 1.6
                // units; interior items count at their ground position.
                for (int i = 0; i < d.items.Count; i++)
                {
                    var it = d.items[i];
                    float dd = Vector2.Distance(new Vector2(it.x, it.z), new Vector2(world.x - buildLot.c.x, world.z - buildLot.c.z));
                    if (dd < best) { best = dd; bi = i; }
                }
                if (bi >= 0)
                {
                    var it = d.items[bi];
                    // Removal refunds integer half the item price, so a price of 75 returns 37.
                    Save.gold += BuildItems[it.kind].price / 2;
                    d.items.RemoveAt(bi);
                    Sfx.Play(Snd.Click, 0.6f, 0.8f);
                    RebuildLotContent(buildLot);
                    return;
                }
                // The house is offered for removal only when no item is within range and the
                // cursor is inside the footprint with no pad.
                if (d.house >= 0 && InsideHouse(d, world - buildLot.c, 0f))
                {
                    // The lot is captured because buildLot may be cleared or changed before the
                    // confirmation is clicked.
                    var lot = buildLot;
                    var c = new Dialog { title = "Remover a casa?", color = C(""), text = "O projeto de " + HouseNames[d.house] + " volta para você e dá para construir de novo." };
                    c.Add("Remover", () =>
                    {
                        dialog = null;
                        // The house goes back as one project; the items already placed stay in the
                        // plot data.
                        Save.houseProjects[d.house]++; d.house = -1;
                        RebuildLotContent(lot); WorldSave.Save();
                    });
                    c.Add("Cancelar", Close);
                    dialog = c;
                }
            }
        }

        /// <summary>
        /// Same yaw-undoing transform as the roof check, but in lot-local coordinates and ignoring
        /// height. A positive pad grows the footprint and a negative one shrinks it: for an 8 by 6
        /// house with pad 0.4 the test is |x| &lt; 4.4 and |z| &lt; 3.4.
        /// </summary>
        static bool InsideHouse(PlotData d, Vector3 local, float pad)
        {
            if (d.house < 0) return false;
            Vector3 l = Quaternion.Euler(0, -d.houseRot, 0) * (local - new Vector3(d.houseX, 0, d.houseZ));
            Vector2 hs = HouseSize[d.house] * 0.5f;
            return Mathf.Abs(l.x) < hs.x + pad && Mathf.Abs(l.z) < hs.y + pad;
        }

        /// <summary>
        /// Converts the mouse to GUI space with the same flip and scale as the labels, so it can be
        /// compared with buildUi.
        /// </summary>
        static Vector2 GuiMouse() { Vector2 m = InputUtil.MousePos(); return new Vector2(m.x / Gui.Scale, (Screen.height - m.y) / Gui.Scale); }

        /// <summary>
        /// Draws the build bar during the GUI pass and writes its rectangle to buildUi, which the
        /// next UpdateBuild uses to ignore clicks over it. Tile clicks set buildSel directly.
        /// </summary>
        void DrawBuildBar()
        {
            if (buildLot == null) return;
            var d = buildLot.Data; if (d == null) return;
            // The width is capped at 1300 or the GUI width minus 40; the height is fixed.
            float barW = Mathf.Min(1300f, Gui.W - 40), barH = 170f;
            // Centred horizontally and lifted 120 units off the bottom edge.
            var r = new Rect(Gui.W / 2 - barW / 2, Gui.H - barH - 120, barW, barH);
            buildUi = r;
            Gui.RoundRect(r, new Color(0.05f, 0.05f, 0.09f, 0.93f), 14);
            Gui.RoundFrame(r, new Color(1f, 0.83f, 0.3f, 0.6f), 1.5f, 14);
            Gui.Text(new Rect(r.x + 18, r.y + 8, 400, 26), "MODO CONSTRUÇÃO", 20, C(""), TextAnchor.UpperLeft, FontStyle.Bold);
            Gui.Text(new Rect(r.x + 240, r.y + 11, barW - 420, 22), "clique: colocar  •  botão direito: remover  •  Q/E: girar  •  G ou Esc: sair", 13, new Color(1, 1, 1, 0.6f), TextAnchor.UpperLeft);
            Gui.Gold(new Rect(r.xMax - 180, r.y + 6, 170, 30), Save.gold, 18, TextAnchor.UpperLeft);
            // Tile clicks are read from the IMGUI event rather than the input helper used for
            // placement.
            var e = Event.current;
            // abas de categoria
            for (int c = 0; c < BuildCats.Length; c++)
                if (Gui.Button(new Rect(r.x + 18 + c * 150, r.y + 40, 140, 34), BuildCats[c], buildCat == c ? new Color(0.6f, 0.45f, 0.15f) : Gui.PanelLight, 16, buildCat == c))
                { buildCat = c; buildSel = 0; buildRot = 0f; }
            // Tile grid layout: 150 by 74 tiles, 8 units apart, starting under the tabs.
            float x0 = r.x + 18, y0 = r.y + 84, cw = 150, ch = 74;
            // The house tab always shows three fixed tiles, one per house type, with their project
            // counts.
            if (buildCat == 0)
            {
                for (int k = 0; k < 3; k++)
                {
                    var rr = new Rect(x0 + k * (cw + 8), y0, cw, ch);
                    bool sel = buildSel == k, hv = rr.Contains(e.mousePosition);
                    Gui.RoundRect(rr, sel ? new Color(1f, 0.83f, 0.3f, 0.3f) : new Color(1, 1, 1, hv ? 0.12f : 0.06f), 10);
                    Gui.Text(new Rect(rr.x, rr.y + 8, rr.width, 22), HouseNames[k], 15, Color.white, TextAnchor.MiddleCenter);
                    Gui.Text(new Rect(rr.x, rr.y + 34, rr.width, 20), "Projetos: " + Save.houseProjects[k], 13, Save.houseProjects[k] > 0 ? C("8ae06a") : new Color(1, 1, 1, 0.45f), TextAnchor.MiddleCenter);
                    // Use() consumes the mouse-down so later IMGUI handlers in this pass ignore
                    // it.
                    if (hv && e.type == EventType.MouseDown && e.button == 0) { buildSel = k; e.Use(); }
                }
                Gui.Text(new Rect(x0 + 3 * (cw + 8) + 10, y0 + 10, 520, 50), d.house >= 0 ? "Este terreno já tem: " + HouseNames[d.house] + ".  Botão direito na casa para remover." : "Projetos de casa: Arquiteta Celina, em Himmelstor.", 14, new Color(1, 1, 1, 0.7f), TextAnchor.UpperLeft);
                return;
            }
            var items = CatItems(buildCat);
            for (int k = 0; k < items.Count; k++)
            {
                var bi = BuildItems[items[k]];
                var rr = new Rect(x0 + k * (cw + 8), y0, cw, ch);
                // Tiles that would overflow the bar are not drawn, and those items cannot be
                // selected from the bar.
                if (rr.xMax > r.xMax - 10) break;
                bool sel = buildSel == k, hv = rr.Contains(e.mousePosition);
                Gui.RoundRect(rr, sel ? new Color(1f, 0.83f, 0.3f, 0.3f) : new Color(1, 1, 1, hv ? 0.12f : 0.06f), 10);
                Gui.Text(new Rect(rr.x + 4, rr.y + 8, rr.width - 8, 22), bi.name, 15, Color.white, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(rr.x, rr.y + 36, rr.width, 20), bi.price.ToString("N0") + " ouro", 13, Save.gold >= bi.price ? Gui.Accent : new Color(1f, 0.5f, 0.45f), TextAnchor.MiddleCenter);
                // buildSel is the tile's position in the category list, which SelectedKind maps
                // back to a BuildItems index.
                if (hv && e.type == EventType.MouseDown && e.button == 0) { buildSel = k; e.Use(); }
            }
        }

        // ----- recoleta da casa (custo baixo: vira uma malha só) -----
        void HC(Transform p, Vector3 lp, Vector3 sc, Color c, bool unlit = false, bool collider = false, bool shadows = true)
        {
            // When the parent has a list in buildRec, the cube is recorded as a min/max box in
            // parent-local space instead of being spawned. Only the exact parent key matches, so
            // children under other transforms still spawn cubes.
            if (buildRec != null && buildRec.TryGetValue(p, out var l))
            { l.Add(new WorldGen.Box { min = lp - sc * 0.5f, max = lp + sc * 0.5f, col = c, collide = collider, glow = unlit }); return; }
            // Without a recording list for this parent, a separate cube object is created at once.
            VoxelFactory.Cube(p, lp, sc, c, unlit, collider, shadows);
        }
        void FlushRec()
        {
            // buildRec is cleared before building, so HC calls after this spawn cubes directly.
            var d = buildRec; buildRec = null;
            if (d == null || gen == null) return;
            // Each parent with boxes gets one merged mesh using the generator's lit and glow
            // materials; empty lists and destroyed parents are skipped.
            foreach (var kv in d)
                if (kv.Key != null && kv.Value.Count > 0)
                    WorldGen.BuildBoxMesh(kv.Key, "Malha", kv.Value, gen.LitMat, gen.GlowMat, true, true);
        }
    }
}
