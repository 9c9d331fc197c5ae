/*
 * Draws the wardrobe and shop panel and builds the floating sky city's floor, underside and rail.
 * On the wardrobe tab, each row edits one field of Save.look through a ref stepper that returns
 * whether it changed; the results are combined so OnLookChanged and the click sound run at most
 * once per frame. The shop tab lists cosmetics, and buying one deducts gold, unlocks it, wears it
 * and saves. BuildSky fills the reserved circles first, then runs the builders, which add boxes
 * through SB; the boxes become meshes only after every builder has run.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex {
  public partial class WorldMode : MonoBehaviour {

    void DrawWardrobe() {
      // The hat shop uses HatColor and the boutique uses pink; this accent colours the border and
      // the title, and a darkened copy colours the PRONTO button.
      Color accent = hatShop ? HatColor : VoxelFactory.Hex("ff8fc0");
      Rect panel = new Rect(30, 70, 700, 950);
      Gui.Box(panel, new Color(0.07f, 0.04f, 0.09f, 0.96f), accent);
      Gui.Text(new Rect(panel.x + 24, panel.y + 14, 660, 44), hatShop ? "CHAPELARIA DA MIMI" : "BOUTIQUE DA AURORA", 32, accent);
      // Shares the title strip but is right-aligned, so the gold total sits opposite the shop
      // name.
      Gui.Text(new Rect(panel.x + 24, panel.y + 20, panel.width - 48, 36), "Ouro " + Save.gold, 22, Gui.Accent, TextAnchor.UpperRight);

      // The last argument is true only for the active tab.
      if (Gui.Button(new Rect(panel.x + 24, panel.y + 66, 320, 46), "Guarda-roupa", Gui.PanelLight, 20, wardrobeTab == 0))
        wardrobeTab = 0;
      if (Gui.Button(new Rect(panel.x + 356, panel.y + 66, 320, 46), hatShop ? "Chapéus" : "Loja", Gui.PanelLight, 20, wardrobeTab == 1))
        wardrobeTab = 1;

      // Only one tab body is drawn per frame; any wardrobeTab value other than 0 shows the shop
      // list.
      if (wardrobeTab == 0) DrawWardrobeRows(panel); else DrawShopList(panel);

      // The accent is blended 45% toward black for the done button, which sits 74 px above the
      // panel's bottom edge.
      if (Gui.Button(new Rect(panel.x + 24, panel.yMax - 74, panel.width - 48, 54), "PRONTO", Color.Lerp(accent, Color.black, 0.45f), 24, false))
        CloseWardrobe();
      Gui.Text(new Rect(Gui.W - 520, Gui.H - 64, 480, 30), "Arraste o personagem com o mouse (ou Q / E) para girar", 16, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleRight, 1);
    }

    void DrawWardrobeRows(Rect panel) {
      // Rows start 130 px below the panel top and each stepper advances y; c collects whether any
      // row or automatic correction changed the look.
      CharacterLook look = Save.look; float y = panel.y + 130; bool c = false;
      c |= WRow(ref y, panel, "Gênero", CharacterLook.GenderNames[CharacterLook.Mod(look.gender, 2)], ref look.gender, 2);
      // Wraps a stored gender outside 0..1 even when no button was pressed, because the later
      // checks and the makeup row compare against the wrapped value.
      look.gender = CharacterLook.Mod(look.gender, 2);
      // A gender change can leave a hair style that the new gender does not allow; it is corrected
      // here and counted as a change so it gets applied.
      if (!CharacterLook.HairAllowed(look.hairStyle, look.gender)) { CharacterLook.FixHair(look); c = true; }
      if (CharacterLook.FixRetired(look)) c = true;
      // Passing the gender makes the hair stepper and its unlocked/total counts use the gender
      // filter.
      c |= WStyle(ref y, panel, CosmeticKind.Hair, ref look.hairStyle, look.gender);
      c |= WColor(ref y, panel, "Cor do cabelo", ref look.hairColor, CharacterLook.HairColors);
      c |= WColor(ref y, panel, "Pele", ref look.skin, CharacterLook.SkinColors);
      c |= WStyle(ref y, panel, CosmeticKind.Eyes, ref look.eyeStyle);
      c |= WColor(ref y, panel, "Cor dos olhos", ref look.eyeColor, CharacterLook.EyeColors);
      c |= WStyle(ref y, panel, CosmeticKind.Mouth, ref look.mouthStyle);
      // The makeup row exists only for gender 1; because y advances only for drawn rows, the rows
      // below move up when it is hidden.
      if (look.gender == 1)
        c |= WStyle(ref y, panel, CosmeticKind.Makeup, ref look.makeup, look.gender);
      c |= WStyle(ref y, panel, CosmeticKind.Outfit, ref look.outfitStyle);
      c |= WColor(ref y, panel, "Cor da roupa", ref look.outfit, CharacterLook.OutfitColors);
      c |= WColor(ref y, panel, "Destaque", ref look.accent, CharacterLook.AccentColors);
      c |= WStyle(ref y, panel, CosmeticKind.Accessory, ref look.accessory);
      // Placed after the last row using the final y, so it follows whichever rows were drawn.
      Gui.Text(new Rect(panel.x + 24, y + 6, panel.width - 48, 50), "Dica: na janela I você pode esconder o visual dos equipamentos.", 16, new Color(1, 1, 1, 0.55f));
      // One refresh and one sound no matter how many fields changed this frame.
      if (c) { OnLookChanged(); Sfx.Play(Snd.Click, 0.5f, 1.3f); }
    }

    /// <summary>
    /// Generic label, "&lt;" value "&gt;" row: the buttons wrap v within 0..n-1 using
    /// CharacterLook.Mod, it returns true only if a button was clicked, and it advances y by 56 (a
    /// 46 px button plus a 10 px gap).
    /// </summary>
    bool WRow(ref float y, Rect p, string label, string val, ref int v, int n) {
      bool c = false;
      Gui.Text(new Rect(p.x + 24, y + 8, 220, 30), label, 20);
      if (Gui.Button(new Rect(p.x + 250, y, 54, 46), "<", Gui.PanelLight, 26)) { v = CharacterLook.Mod(v - 1, n); c = true; }
      Gui.Text(new Rect(p.x + 310, y, 300, 46), val, 19, Gui.Accent, TextAnchor.MiddleCenter);
      if (Gui.Button(new Rect(p.x + 616, y, 54, 46), ">", Gui.PanelLight, 26)) { v = CharacterLook.Mod(v + 1, n); c = true; }
      y += 56; return c;
    }
    /// <summary>
    /// Same layout as WRow but shows a colour swatch with a 3 px black frame; the swatch index is
    /// wrapped too, so a stored value outside the palette still reads a valid entry.
    /// </summary>
    bool WColor(ref float y, Rect p, string label, ref int v, Color[] cols) {
      bool c = false;
      Gui.Text(new Rect(p.x + 24, y + 8, 220, 30), label, 20);
      if (Gui.Button(new Rect(p.x + 250, y, 54, 46), "<", Gui.PanelLight, 26)) { v = CharacterLook.Mod(v - 1, cols.Length); c = true; }
      Rect sw = new Rect(p.x + 320, y + 4, 280, 38); Gui.Rect(new Rect(sw.x - 3, sw.y - 3, sw.width + 6, sw.height + 6), Color.black); Gui.Rect(sw, cols[CharacterLook.Mod(v, cols.Length)]);
      if (Gui.Button(new Rect(p.x + 616, y, 54, 46), ">", Gui.PanelLight, 26)) { v = CharacterLook.Mod(v + 1, cols.Length); c = true; }
      y += 56; return c;
    }
    /// <summary>
    /// Style row whose stepping goes through Cosmetics.Step with a gender argument (default -1); a
    /// second small line shows the unlocked and total counts for that kind.
    /// </summary>
    bool WStyle(ref float y, Rect p, CosmeticKind k, ref int v, int gender = -1) {
      bool c = false;
      Gui.Text(new Rect(p.x + 24, y + 2, 220, 30), Cosmetics.KindName(k), 20);
      Gui.Text(new Rect(p.x + 24, y + 26, 220, 22), Cosmetics.UnlockedCount(k, gender) + "/" + Cosmetics.CountFor(k, gender) + " liberados", 14, new Color(1, 1, 1, 0.5f));
      if (Gui.Button(new Rect(p.x + 250, y, 54, 46), "<", Gui.PanelLight, 26)) { v = Cosmetics.Step(k, v, -1, gender); c = true; }
      Gui.Text(new Rect(p.x + 310, y, 300, 46), Cosmetics.Name(k, v), 19, Gui.Accent, TextAnchor.MiddleCenter);
      if (Gui.Button(new Rect(p.x + 616, y, 54, 46), ">", Gui.PanelLight, 26)) { v = Cosmetics.Step(k, v, 1, gender); c = true; }
      y += 56; return c;
    }

    void DrawShopList(Rect panel) {
      // The view starts 126 px down and ends 94 px above the panel bottom, leaving room for the
      // PRONTO button.
      Rect view = new Rect(panel.x + 20, panel.y + 126, panel.width - 40, panel.height - 220); float rowH = 76;
      List<CosmeticEntry> list = hatShop ? HatShopEntries() : Cosmetics.All;
      // The content height is one 76 px row per entry, so ten entries scroll over 760 px; the
      // content is 20 px narrower than the view.
      shopScroll = GUI.BeginScrollView(view, shopScroll, new Rect(0, 0, view.width - 20, list.Count * rowH));
      for (int i = 0; i < list.Count; i++) {
        // Each row is 8 px shorter than its slot, which leaves a gap between boxes.
        CosmeticEntry e = list[i]; Rect r = new Rect(0, i * rowH, view.width - 24, rowH - 8);
        bool owned = Cosmetics.IsUnlocked(e.kind, e.index); bool drop = Cosmetics.IsBossDrop(e);
        // Border priority: green when owned, gold for boss drops, otherwise the shop accent.
        Gui.Box(r, owned ? new Color(.12f, .2f, .14f, .9f) : Gui.Panel, owned ? new Color(.4f, 1, .6f) : drop ? VoxelFactory.Hex("ffd34d") : (hatShop ? HatColor : VoxelFactory.Hex("ff8fc0")));
        Gui.Text(new Rect(r.x + 14, r.y + 6, 380, 28), Cosmetics.Name(e.kind, e.index), 20);
        // The requirement text is appended only for entries with no positive price, which can only
        // be earned.
        Gui.Text(new Rect(r.x + 14, r.y + 36, 400, 24), Cosmetics.KindName(e.kind) + (e.price <= 0 ? "  ·  " + e.requirement : ""), 15, new Color(1, 1, 1, .6f));
        Rect b = new Rect(r.xMax - 180, r.y + 10, 168, 48);
        // Wearing an owned item also switches back to the wardrobe tab so the result is shown.
        if (owned) { if (Gui.Button(b, "Usar", Gui.PanelLight, 18)) { Wear(e.kind, e.index); wardrobeTab = 0; } }
        else if (e.price > 0) {
          bool can = Save.gold >= e.price;
          // Gui.Button runs before the gold check, so the button is always drawn, greyed when
          // unaffordable, and a click acts only if gold suffices.
          if (Gui.Button(b, e.price + " ouro", can ? Color.Lerp(Gui.Accent, Color.black, .45f) : new Color(.22f, .2f, .24f, .9f), 19) && can) {
            // Gold is deducted before unlocking and wearing; Wear saves once, and the save at the
            // end of this block runs after the effects.
            Save.gold -= e.price; Cosmetics.Unlock(e.kind, e.index); Wear(e.kind, e.index);
            // The particle burst is skipped when no player object exists, while the sounds and
            // save still happen.
            Sfx.Play(Snd.Coin, .8f, 1, .06f); Sfx.Play(Snd.Cheer, .3f, 1.3f, .06f); if (player != null) Fx.Burst(player.transform.position + Vector3.up, VoxelFactory.Hex("ff8fc0"), 24, 5f, .1f, 0.7f, -1f, .6f); WorldSave.Save();
          }
        } else if (drop) { Gui.Text(b, "Drop de chefe", 17, new Color(1, .83f, .3f, .8f), TextAnchor.MiddleCenter); }
        else { Gui.Text(b, "Conquista", 17, new Color(1, 1, 1, .45f), TextAnchor.MiddleCenter); }
      }
      // Must pair with the BeginScrollView above, even when the list is empty.
      GUI.EndScrollView();
    }

    /// <summary>Veste a cosmética escolhida.</summary>
    void Wear(CosmeticKind k, int i) {
      CharacterLook look = Save.look;
      // Any kind without its own case, including Accessory, writes the accessory field.
      switch (k) {
        case CosmeticKind.Hair: look.hairStyle = i; break;
        case CosmeticKind.Eyes: look.eyeStyle = i; break;
        case CosmeticKind.Outfit: look.outfitStyle = i; break;
        case CosmeticKind.Mouth: look.mouthStyle = i; break;
        case CosmeticKind.Makeup: look.makeup = i; break;
        default: look.accessory = i; break;
      }
      // Saves before refreshing the look.
      WorldSave.Save(); OnLookChanged();
    }
    /// <summary>
    /// Dungeon takes precedence over sky; only outside both is the terrain generator queried.
    /// </summary>
    public float GroundHere(float x, float z) { return inDungeon ? dungeonFloorY : inSky ? SkyY : gen.Ground(x, z); }
    public Zone ZoneHere(Vector3 p) { return inDungeon ? dungeonZone : inSky ? Zone.Sky : gen.ZoneAt(p.x, p.z); }

    void BuildSky() {
      // A fixed seed makes every srng-driven choice, such as the underside bumps, repeat on each
      // build; adding or reordering srng calls shifts every later value.
      srng = new System.Random(4242);
      skyRoot = new GameObject("ReinoDosCeus").transform; skyRoot.SetParent(root, false);
      // Each Reserve adds a (centre, radius) circle that IsReserved checks; they are all added
      // before the builders run.
      Reserve(0, 0, 31); Reserve(ColoCenter.x, ColoCenter.z, 35);
      Reserve(-84, 0, 27);
      Reserve(60, -60, 13); Reserve(52, 0, 12); Reserve(70, 0, 12); Reserve(88, 0, 12); Reserve(104, 0, 10); Reserve(66, -16, 7); Reserve(85, 16, 6); Reserve(42, -24, 8);
      Reserve(SkyDescend.x, SkyDescend.z, 13);
      Reserve(-44, 50, 9);
      Reserve(-30, -40, 9);
      Reserve(StageCenter.x, StageCenter.z + 16, 50);
      Reserve(WarehousePos.x, WarehousePos.z, 10);
      ReserveCathedral();
      ReserveTowerCastle();
      ReserveStable();
      ReserveSkyLots();
      BuildSkyFloor(); BuildSkyUnderside(); BuildRail();
      BuildFountain(); BuildPlazaRing(); BuildColosseum();
      TavernInfo grandTavern = BuildGrandTavern("Taverna do Dragão Dourado", new Vector2(-84, 0), C("ffc94a"));
      TavernInfo silverTavern = BuildTavern("Taverna da Folha de Prata", new Vector2(60f, -60f), 16, 14, 3, C("ffc94a"), 3.8f);
      BuildMarket(); BuildDescentCircle(); BuildTrainingYard(); BuildLibrary(); BuildSkyTreesAndHouses(); BuildFloatingIslets(); BuildWarehouse(); BuildOuterDistricts();
      BuildStage();
      BuildCathedral();
      BuildCelestialTower();
      BuildImperialCastle();
      BuildStable();
      BuildSkyDecor();
      // Collected boxes become meshes only here: skyBoxes with the collision flag set, skyDeco
      // without, both in chunks of 24.
      WorldGen.BuildBoxMeshChunked(skyRoot, "SkyCity", skyBoxes, gen.LitMat, gen.GlowMat, true, 24);
      WorldGen.BuildBoxMeshChunked(skyRoot, "SkyDeco", skyDeco, gen.LitMat, gen.GlowMat, false, 24);
      canopies.Clear();
      // Each canopy list becomes its own mesh, so its renderer can be kept in canopies; the lists
      // are cleared afterwards.
      foreach (List<WorldGen.Box> boxes in canopyLists)
        canopies.Add(WorldGen.BuildBoxMesh(skyRoot, "Canopy", boxes, gen.LitMat, gen.GlowMat, false).GetComponent<MeshRenderer>());
      canopyLists.Clear();
      // The people builder needs the two taverns built above.
      BuildSkyNav(); BuildSkyPeople(grandTavern, silverTavern); BuildSkyMinimap();
    }
    void Reserve(float x, float z, float r) { reserved.Add(new KeyValuePair<Vector2, float>(new Vector2(x, z), r)); }
    /// <summary>
    /// True on the cross of main streets (|x| or |z| under 6), in the ring bands 55–65, 116–124 and
    /// 241–251, beyond 367, or inside any reserved circle, each widened by pad. For example, (40,
    /// 40) with pad 0 has r ≈ 56.6 and is reserved by the first band.
    /// </summary>
    bool IsReserved(float x, float z, float pad) {
      if (Mathf.Abs(x) < 6 + pad || Mathf.Abs(z) < 6 + pad) return true;
      float rr = Mathf.Sqrt(x * x + z * z); if (rr > 55 - pad && rr < 65 + pad) return true;
      if (rr > 367 - pad) return true;
      if (rr > 116 - pad && rr < 124 + pad) return true;
      if (rr > 241 - pad && rr < 251 + pad) return true;
      foreach (var r in reserved) if (Vector2.Distance(r.Key, new Vector2(x, z)) < r.Value + pad) return true;
      return false;
    }
    /// <summary>
    /// Centres the box on (cx, cz) with its base at SkyY + y0. Colliding boxes go to skyBoxes and
    /// others go to canopyTarget when set, else skyDeco. For example, SB(0, 0, 0, 2, 1, 2) spans
    /// (-1, SkyY, -1) to (1, SkyY+1, 1).
    /// </summary>
    void SB(float cx, float y0, float cz, float sx, float sy, float sz, Color col, bool collide = true, bool glow = false) { var list = collide ? skyBoxes : (canopyTarget ?? skyDeco); list.Add(new WorldGen.Box { min = new Vector3(cx - sx / 2, SkyY + y0, cz - sz / 2), max = new Vector3(cx + sx / 2, SkyY + y0 + sy, cz + sz / 2), col = col, collide = collide, glow = glow }); }
    /// <summary>
    /// Like SB but targets an explicit list; note that glow comes before collide here.
    /// </summary>
    void SBList(List<WorldGen.Box> list, float cx, float y0, float cz, float sx, float sy, float sz, Color col, bool glow = false, bool collide = true) { list.Add(new WorldGen.Box { min = new Vector3(cx - sx / 2, SkyY + y0, cz - sz / 2), max = new Vector3(cx + sx / 2, SkyY + y0 + sy, cz + sz / 2), col = col, collide = collide, glow = glow }); }
    /// <summary>
    /// Places segs boxes at equal angles on a circle, skipping those within skipHalf degrees of
    /// skipAng (only when skipAng &gt; -900), and uses alt for odd segments. Height grows by up to
    /// 0.018 with i % 4 and size by 0.0015 per index. For example, segs 8 gives 45° steps, and
    /// skipAng 90 with skipHalf 30 drops only the 90° box.
    /// </summary>
    void RingBoxes(float cx, float cz, float r, int segs, float size, float y0, float h, Color col, bool collide, bool glow = false, float skipAng = -999, float skipHalf = 0, Color? alt = null) { for (int i = 0; i < segs; i++) { float a = i * 360f / segs; if (skipAng > -900 && Mathf.Abs(Mathf.DeltaAngle(a, skipAng)) < skipHalf) continue; float rad = a * Mathf.Deg2Rad; Color c = alt != null && i % 2 == 1 ? alt.Value : col; float jr = i % 4 * 0.006f; float je = i * 0.0015f; SB(cx + Mathf.Cos(rad) * r, y0, cz + Mathf.Sin(rad) * r, size + je, h + jr, size + je * 0.7f, c, collide, glow); } }
    /// <summary>
    /// Checked in priority order: the cathedral override, the colosseum, the elevator plaza, the
    /// streets, then the rings and the outer districts.
    /// </summary>
    Color SkyFloorColor(float x, float z) {
      Color? cath = CathedralFloor(x, z);
      if (cath != null) return cath.Value;
      float r = Mathf.Sqrt(x * x + z * z);
      // b1 alternates on a 2 m checkerboard.
      bool b1 = ((Mathf.FloorToInt(x / 2) + Mathf.FloorToInt(z / 2)) & 1) == 0;
      // A hash of the scaled coordinates keeps 3 bits, mapped to a brightness offset from -0.015
      // (bits 0) to +0.015 (bits 7).
      float vary = ((Mathf.FloorToInt(x * 7.3f) * 31 + Mathf.FloorToInt(z * 5.1f) * 17) & 7) / 7f * 0.03f - 0.015f;
      // Mar adds that offset to every channel, clamps, and forces alpha to 1.
      Color Mar(Color c) => new Color(Mathf.Clamp01(c.r + vary), Mathf.Clamp01(c.g + vary), Mathf.Clamp01(c.b + vary), 1);
      // Coliseu
      float rc = Vector2.Distance(new Vector2(x, z), new Vector2(ColoCenter.x, ColoCenter.z));
      // A 1.2 m border line inside the arena edge, then a checkered floor.
      if (rc < ColoArena) { if (rc > ColoArena - 1.2f) return C("cfc8ba"); return Mar(b1 ? C("eadcc0") : C("f5f0e8")); }
      // Plaza do elevador
      if (r < 29f) {
        // Lines at radius 12–13 and 27–28.5 frame the plaza.
        if ((r > 12 && r < 13) || (r > 27f && r < 28.5f)) return C("cfc8ba");
        float a = Mathf.Atan2(z, x) * Mathf.Rad2Deg;
        // |sin(8a)| peaks 16 times per turn, giving 16 narrow spokes between the two lines.
        if (r > 13f && r < 27f && Mathf.Abs(Mathf.Sin(a * 8f * Mathf.Deg2Rad)) > .93f) return C("f5f0e8");
        return Mar(b1 ? C("faf6ee") : C("f1ebde"));
      }
      // Ruas
      if (Mathf.Abs(x) < 4.5f || Mathf.Abs(z) < 4.5f) {
        // Kerb lines run near |x| or |z| = 4, but only where exactly one street covers the point,
        // so the crossing itself has no line.
        if (Mathf.Min(Mathf.Abs(Mathf.Abs(x) - 4f), Mathf.Abs(Mathf.Abs(z) - 4f)) < .5f && (Mathf.Abs(x) < 4.5f) != (Mathf.Abs(z) < 4.5f)) return C("cfc8ba");
        return Mar(b1 ? C("f4eee2") : C("ebe3d2"));
      }
      if (r > 58.5f && r < 59.5f) return C("cfc8ba");
      if (r > 55f && r < 63f) return Mar(b1 ? C("f4eee2") : C("ebe3d2"));
      if (r > 96.5f && r < 97.3f) return C("cfc8ba");
      // Beyond 116 the checker grows to 4 m cells (gb).
      if (r > 116f) {
        bool gb = ((Mathf.FloorToInt(x / 4f) + Mathf.FloorToInt(z / 4f)) & 1) == 0;
        // && binds tighter than ||: lines at 116–119.5 and at 245.5–247.
        if (r < 119.5f || r > 245.5f && r < 247f) return C("cfc8ba");
        if (r < 124f || r > 241f && r < 251f) return Mar(gb ? C("f4eee2") : C("ebe3d2"));
        float rr = Vector2.Distance(new Vector2(x, z), new Vector2(StageCenter.x, StageCenter.z + 16));
        // Stage disc of radius 44 with a 1.4 m rim line, alternating light and dark cells.
        if (rr < 44f) { if (rr > 42.6f) return C("cfc8ba"); return Mar(gb ? C("f7f3ea") : C("33263a")); }
        if (Mathf.Abs(x) < 4.5f || Mathf.Abs(z) < 4.5f) return Mar(gb ? C("f4eee2") : C("ebe3d2"));
        // Low-frequency noise paints two greens at the high and low ends and leaves the middle as
        // paving.
        float no = Mathf.PerlinNoise(x * .035f + 70, z * .035f + 70);
        if (no > .5f) return Mar(C("66ad5a")); if (no < .3f) return Mar(C("78b866"));
        return Mar(gb ? C("fbf7ef") : C("ede6d6"));
      }
      // Inside radius 116, noise above 0.52 turns the paving green.
      if (Mathf.PerlinNoise(x * .06f + 30, z * .06f + 30) > .52f) return Mar(C("6cb05e"));
      return Mar(b1 ? C("fbf7ef") : C("ede6d6"));
    }
    /// <summary>
    /// Covers the disc with flat quads coloured by SkyFloorColor. Quads whose centre is inside
    /// SkyRadius go into 24 m chunk meshes, quads that straddle the edge go into one SkyEdge mesh,
    /// and quads wholly outside are dropped.
    /// </summary>
    void BuildSkyFloor() {
      var chunks = new Dictionary<long, WorldGen.MB>();
      WorldGen.MB sides = new WorldGen.MB();
      float y = SkyY, R2 = SkyRadius * SkyRadius;
      void Face(float x0, float z0, float s) {
        float cx = x0 + s / 2, cz = z0 + s / 2;
        // Distance from the origin to the nearest point of the quad; if even that is outside the
        // radius, the quad is skipped.
        float nx = Mathf.Max(0, Mathf.Abs(cx) - s / 2), nz = Mathf.Max(0, Mathf.Abs(cz) - s / 2);
        if (nx * nx + nz * nz >= R2) return;
        WorldGen.MB target = sides;
        if (cx * cx + cz * cz <= R2) {
          // Chunk x goes in the high 32 bits and z, cast to uint, in the low bits, so a negative z
          // cannot sign-extend into x. For example, x0 = -30 gives chunk -2.
          long key = ((long)Mathf.FloorToInt(x0 / 24) << 32) | (uint)Mathf.FloorToInt(z0 / 24);
          if (!chunks.TryGetValue(key, out target)) { target = new WorldGen.MB(); chunks.Add(key, target); }
        }
        Color c = SkyFloorColor(cx, cz);
        target.v.Add(new Vector3(x0, y, z0)); target.v.Add(new Vector3(x0 + s, y, z0));
        target.v.Add(new Vector3(x0, y, z0 + s)); target.v.Add(new Vector3(x0 + s, y, z0 + s));
        for (int k = 0; k < 4; k++) target.c.Add(c); target.Quad(0, 1, 2, 3);
      }
      // The start is rounded outward to a multiple of 4; SkyRadius 118 gives ceil(29.5) × 4 =
      // -120.
      float start = -Mathf.Ceil(Mathf.Sqrt(R2) / 4) * 4;
      for (float z = start; z < SkyRadius; z += 4) {
        for (float x = start; x < SkyRadius; x += 4) {
          float near = Mathf.Min(Mathf.Abs(x), Mathf.Abs(x + 4));
          float nearZ = Mathf.Min(Mathf.Abs(z), Mathf.Abs(z + 4));
          if (x < 0 && x + 4 > 0) near = 0;
          if (z < 0 && z + 4 > 0) nearZ = 0;
          // Blocks whose nearest point lies within 119 m (14161 = 119²) are split into four 2 m
          // quads for finer colour detail; those farther out stay as a single 4 m quad.
          bool inside = near * near + nearZ * nearZ < 14161f;
          if (!inside) { Face(x, z, 4); continue; }
          for (int i = 0; i < 4; i++) Face(x + (i & 1) * 2, z + (i >> 1) * 2, 2);
        }
      }
      var floor = new GameObject("SkyFloor").transform; floor.SetParent(skyRoot, false);
      foreach (var kv in chunks) {
        MeshRenderer r = WorldGen.MakeObject(floor, "SkyFloorPart", kv.Value, new WorldGen.MB(), gen.LitMat, gen.GlowMat).GetComponent<MeshRenderer>();
        // Floor chunks are set not to cast shadows.
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      }
      WorldGen.MakeObject(skyRoot, "SkyEdge", sides, new WorldGen.MB(), gen.LitMat, gen.GlowMat);
      for (float w = -SkyRadius; w < SkyRadius; w += 8f) {
        float z0 = w + 4;
        // Each 8 m strip along z uses the smallest |z| among its edges and centre, giving the
        // widest chord. With R = 118 and w = -120, the smallest is 112, so hw = √(13924 − 12544) ≈
        // 37.1.
        float hw = Mathf.Sqrt(Mathf.Max(0, R2 - Mathf.Min(z0 * z0, w * w, (w + 8) * (w + 8))));
        if (hw < 1f) continue;
        var col = new GameObject("FloorCol"); col.transform.SetParent(skyRoot, false);
        col.transform.position = new Vector3(0, SkyY - 1f, z0);
        // The collider is centred 1 below SkyY with height 2, so its top is flush with the floor.
        col.AddComponent<BoxCollider>().size = new Vector3(hw * 2, 2, 8);
      }
    }
    void BuildSkyUnderside() {
      string[] shades = { "d8d0c0", "c9c0ae", "b8ae9a", "a89e8a", "8a7a66", "6b5a48" };
      // Camadas de rocha em anéis decrescentes.
      for (int tier = 0; tier < 9; tier++) {
        // Nine tiers, each 10.5% narrower and 4.5 lower: tier 0 has its base at -6.7 with the full
        // radius, and tier 8 at -42.7 with 16% of the radius.
        float rr = SkyRadius * (1f - tier * 0.105f);
        float y0 = -2.2f - (tier + 1) * 4.5f;
        // Cell size is 12, scaled up only when SkyRadius exceeds 160.
        float cs = 12 * Mathf.Max(1f, SkyRadius / 160f);
        for (float z = -rr; z < rr; z += cs) for (float x = -rr; x < rr; x += cs) {
            float cx = x + cs / 2, cz = z + cs / 2;
            float bump = (float)srng.NextDouble() * 3;
            // The random bump both trims the circular edge and pushes the box lower and taller; it
            // consumes srng in loop order.
            if (cx * cx + cz * cz > (rr - bump) * (rr - bump)) continue;
            // The shade darkens with the tier and the bump, capped at the last entry: tier 3 with
            // bump 2.5 picks index 1 + 1 = 2.
            SB(cx, y0 - bump, cz, cs + .5f, 4.6f + bump, cs + .5f, C(shades[Mathf.Min(shades.Length - 1, tier / 2 + (int)(bump / 2))]), false);
          }
      }
      // Pilares afunilados descendo.
      for (int i = 0; i < 10; i++) {
        float a = i / 10f * Mathf.PI * 2f + .3f;
        for (int s = 0; s < 10; s++) {
          // Each of the 10 pillars spirals inward from radius 30 to 8.4 while dropping 5.5 per
          // segment and thinning by 0.15.
          float rr = 30f - s * 2.4f;
          SB(Mathf.Cos(a) * rr, -10 - s * 5.5f, Mathf.Sin(a) * rr, 3.4f - s * .15f, 6, 3.4f - s * .15f, s % 2 == 0 ? C("9a9085") : C("5e4030"), false);
        }
      }
      // Ondas alaranjadas na rocha.
      for (int i = 0; i < 14; i++) {
        float a = i / 14f * Mathf.PI * 2f;
        // SBAbs takes an absolute height, so rr sets the y of each stacked box (74, 82 … 114) in a
        // radius-7 ring, not a radius.
        for (float rr = 74f; rr < 120f; rr += 8f)
          SBAbs(Mathf.Cos(a) * 7 + .5f, rr, Mathf.Sin(a) * 7 + .5f, 3.6f, 8.2f, 3.6f, (i & 1) == 0 ? C("f97316") : C("7a5640"));
      }
      // Seis raios de luz descendo da borda.
      for (int i = 0; i < 6; i++) {
        float a = (i * 60f + 15f) * Mathf.Deg2Rad;
        // Six beams at 15°, 75° and so on, placed 0.6 outside the rim, each with a 40 m glowing
        // shaft and a bright cap; colour channels above 1 are passed as-is.
        float cx = Mathf.Cos(a) * (SkyRadius + .6f), cz = Mathf.Sin(a) * (SkyRadius + .6f);
        SB(cx, -40, cz, 3, 40, 3, C("bfeaff"), false, true);
        SB(cx, -.4f, cz, 4.4f, .5f, 4.4f, new Color(1.6f, 1.7f, 1.8f), false, true);
        // Four thin glowing strips step inward from the rim in 2.2 m steps.
        for (int k = 1; k < 5; k++) { float rr = SkyRadius - k * 2.2f; SB(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr, 2.2f, 0.08f, 2.2f, new Color(0.6f, 1.7f, 2.4f), false, true); }
      }
    }
    /// <summary>
    /// Unlike SB, the height is absolute (no SkyY), the box always goes to skyDeco, and it never
    /// collides or glows.
    /// </summary>
    void SBAbs(float cx, float y0, float cz, float sx, float sy, float sz, Color col) { skyDeco.Add(new WorldGen.Box { min = new Vector3(cx - sx / 2, y0, cz - sz / 2), max = new Vector3(cx + sx / 2, y0 + sy, cz + sz / 2), col = col, collide = false }); }
    /// <summary>Nº de segmentos do anel exterior, proporcional ao raio.</summary>
    static int RailSegs { get { return Mathf.RoundToInt(180f * SkyRadius / 118f); } }
    void BuildRail() {
      // A colliding 1.2 m wall with alternating colours, then a non-colliding gold coping on top.
      // RailSegs is 180 at radius 118.
      RingBoxes(0, 0, SkyRadius - .6f, RailSegs, 2.3f, 0, 1.2f, C("f6f1e8"), true, false, -999, 0, C("ece6d8"));
      RingBoxes(0, 0, SkyRadius - .6f, RailSegs, 2.5f, 1.2f, .18f, C("d9b75a"), false);
      // At radius 118 this gives 36 posts, offset half a step so they fall between segment starts;
      // each post collides and carries a cap and a glowing knob.
      int bumps = Mathf.RoundToInt(36f * SkyRadius / 118f);
      for (int i = 0; i < bumps; i++) { float a = ((i + .5f) / bumps) * Mathf.PI * 2; float x = Mathf.Cos(a) * (SkyRadius - .6f), z = Mathf.Sin(a) * (SkyRadius - .6f); SB(x, 0, z, 1, 3.2f, 1, C("f8f4ec"), true); SB(x, 3.2f, z, 1.3f, 0.3f, 1.3f, C("d9b75a"), false); SB(x, 3.5f, z, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true); }
    }
  }
}
