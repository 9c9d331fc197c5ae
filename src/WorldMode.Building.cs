/*
 * Builds the sky-city stable (fence, roof, stalls, lanterns, three preview mounts and a
 * stable-master NPC) and its dialog for equipping mounts that do not fly. Every frame, footstep
 * particles are spawned for the local player and remote players: speed comes from position deltas
 * kept in stepLast, and stepNext sets the cadence. StepFx picks a palette and an extra effect from
 * sky, road, beach or zone. The forge shares forgeGrid, forgeType and forgeDirty: OpenForge or
 * LoadTemplate fill them, and UpdateForgePreview rebuilds the voxel weapon when dirty and renders
 * it with a hidden camera into a texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaNex
{
    public partial class WorldMode
    {
        void BuildStable()
        {
            kOrigin = StablePos;
            Color wood = C("8a6a40"), woodD = C("6a4e2c"), roof = C("ece6d8"), pole = C("4a3424"), gold = C("d9b75a");
            K(0f, 0f, 0f, 40f, 0.1f, 40f, C("4aa03c"), false, false);
            // z takes the odd values -19 to 19. The condition skips the swapped-axis post only
            // when s is -1 and |z| is at most 4, so the four posts at z = -3, -1, 1 and 3 are left
            // out on that side.
            for (float z = -19; z <= 19; z += 2f) foreach (int s in new[] { -1, 1 }) { K(z, 0f, s * 19.5f, 0.3f, 1.4f, 0.3f, woodD, true, false); if (s > 0 || Mathf.Abs(z) > 4f) K(s * 19.5f, 0f, z, 0.3f, 1.4f, 0.3f, woodD, true, false); }
            foreach (int s in new[] { -1, 1 })
            {
                K(0f, 1f, s * 19.5f, 39f, 0.18f, 0.12f, wood, true, false);
                K(s * 19.5f, 1f, 0f, 0.12f, 0.18f, 39f, wood, true, false);
            }
            // Five pairs of tall posts sit at x = -8, -4, 0, 4 and 8, one row at z = 12 and one at
            // z = 18.
            for (int i = -2; i <= 2; i++)
            {
                K(i * 4f, 0f, 12f, 0.5f, 5f, 0.5f, woodD, true, false);
                K(i * 4f, 0f, 18f, 0.5f, 5f, 0.5f, woodD, true, false);
            }
            K(0f, 0f, 18.4f, 17f, 5f, 0.4f, roof, true, false);                  // lona no fundo (barreira)
            // Four layers stack upward at y = 5, 5.6, 6.2 and 6.8. Width shrinks by 0.2 per layer
            // and depth by 1.8, from 8 down to 2.6, and colours alternate between pole and a
            // lightened pole.
            for (int i = 0; i < 4; i++) K(0f, 5f + i * 0.6f, 15f, 18f - i * 0.2f, 0.6f, 8f - i * 1.8f, i % 2 == 0 ? pole : Color.Lerp(pole, Color.white, 0.15f), false, false);  // telhado em camadas
            // Three stalls at x = -5.2, 0 and 5.2, each with a trough offset 1.6 in x and placed
            // at z = 13.2.
            for (int i = -1; i <= 1; i++)
            {
                K(i * 5.2f, 0f, 16.5f, 2.6f, 1f, 2.2f, C("e8c860"), false, false);     // manjedoura
                K(i * 5.2f + 1.6f, 0f, 13.2f, 1.2f, 0.6f, 0.6f, wood, false, false);     // cocho
                K(i * 5.2f + 1.6f, 0.45f, 13.2f, 1f, 0.1f, 0.4f, C("2e1d12"), false, true);
            }
            K(0f, 5.6f, 11.6f, 6f, 1.2f, 0.2f, gold, false, false);                  // placa do Tobias
            K(0f, 5.9f, 11.5f, 4.6f, 0.6f, 0.1f, C("3a2418"), false, false);
            // AddNightLight receives a world position built from StablePos.x, SkyY and StablePos.z
            // plus the same (s*6, -20.5) offsets used for the lantern post, raised 3.6.
            foreach (int s in new[] { -1, 1 }) { K(s * 6f, 0f, -20.5f, 0.35f, 3.4f, 0.35f, gold, true, false); K(s * 6f, 3.4f, -20.5f, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true); AddNightLight(new Vector3(StablePos.x + s * 6f, SkyY + 3.6f, StablePos.z - 20.5f), C("ffe0a0"), 10f, 1.1f); }
            // The mounts below are parented to stableRoot, so their localPosition values are
            // offsets from StablePos.
            stableRoot = VoxelFactory.Pivot(skyRoot, StablePos, "Estabulo");
            // montarias A VENDA (sempre visíveis)
            float[] px = { -11f, 0f, 11f };
            // px and mk are paired by index: the mount at x = -11 gets kind 3, at 0 kind 4, at 11
            // kind 5. The loop bound of 3 must match both arrays.
            int[] mk = { 3, 4, 5 };
            for (int i = 0; i < 3; i++)
            {
                MountRig r = MountRig.Preview(stableRoot, mk[i]);
                r.calm = true;
                r.transform.localPosition = new Vector3(px[i], 0.1f, 1f);
                // Each preview is turned 180 degrees about Y and marked calm before the NPC is
                // created.
                r.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }
            // The NPC stands 9 units toward -z from the stable centre, and OpenStableDialog is its
            // interaction callback.
            MakeNpc("Mestre de Estábulo Tobias", "Montarias", StablePos + new Vector3(0f, 0.1f, -9f),
                new CharacterLook { gender = 0, hairStyle = 3, skin = 2, eyeStyle = 0, outfitStyle = 5, accessory = 0, hairO = C("6a4028"), outfitO = C("c8a838"), accentO = C("d9b75a"), eyeO = C("3a2d20") }, OpenStableDialog);
        }

        void OpenStableDialog()
        {
            // The mount level is read into the text when the dialog opens, so the shown value is
            // the one current at that moment.
            var d = new Dialog { title = "Mestre de Estábulo Tobias  -  Himmelstor", color = C("e8b84a"),
                text = "Cavalos, tartarugas e leopardos prontos para a estrada (nível " + Companions.MountLevel + ").\nO grifo e os dragões ali no piquete? São da guarda imperial: ainda não estão à venda.\nQuer voar? Dizem que o Ancião da Torre Celestial ensina a Arte da Espada Voadora a quem ascende uma arma." };
            for (int i = 0; i < Companions.Mounts.Length; i++)
            {
                // Mounts for which IsFlying is true are never listed here.
                if (Companions.IsFlying(i)) continue;
                // id copies i because every lambda would otherwise share the single loop variable
                // and see its final value, Mounts.Length.
                var md = Companions.Mount(i); int id = i;
                d.Add(md.name + (Save.mount == i ? "  (equipada)" : "  •  equipar"), () =>
                {
                    // The level gate runs at click time, so locked mounts are still listed and
                    // clicking one only shows a toast and leaves the dialog open.
                    if (Save.level < Companions.MountLevel) { Toast("Ainda não", "montarias liberam no nível " + Companions.MountLevel, new Color(1f, .55f, .5f)); return; }
                    // The player is dismounted only when currently mounted without mySword, before
                    // the equipped index changes.
                    if (player != null && player.mounted && mySword == null) Dismount();
                    // Setting dialog to null closes the menu after the choice is saved.
                    Save.mount = id; WorldSave.Save(); Toast(md.name + " equipada", "aperte N para invocar", md.detail); dialog = null;
                });
            }
            d.Add("Até logo", Close);
            dialog = d;
        }

        void UpdateFootsteps(Vector3 pp)
        {
            // pp is the reference position for the 30 m audio/particle radius.
            if (gen == null || inDungeon || diving) return;
            float now = Time.time, dt = Mathf.Max(Time.deltaTime, 1e-4f);
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.IsAlive || f.isMonster) continue;
                if (f != player && !f.remotePlayer) continue;
                Vector3 pos = f.transform.position;
                if ((pos - pp).sqrMagnitude > 900f) continue;                            // > ~30m: sem áudio/partículas (o nó segue)
                // A fighter seen for the first time yields the default Vector3.zero, so that frame
                // only records its position and emits nothing.
                stepLast.TryGetValue(f, out var prev); stepLast[f] = pos;
                if (prev == Vector3.zero) continue;
                // Speed is horizontal only, taken from Combat.Flat of the frame delta. dt is
                // clamped to at least 1e-4 to avoid dividing by zero.
                float spd = Combat.Flat(pos - prev).magnitude / dt;
                // The 30 cap also drops frames where a fighter jumped a long distance, such as a
                // teleport.
                if (spd < 1.2f || spd > 30f || f.swimming) continue;                     // parado ou na água: passo à parte
                if (f == player && (onBoat || Riding || OnSomeDeck(pos))) continue;      // convés e cavalgada
                float ground = inSky ? SkyY : gen.Ground(pos.x, pos.z);
                // The local player uses its CharacterController grounded flag. Remote players
                // count as grounded when within 0.35 of the terrain height, or of SkyY in the sky.
                if (f == player ? !f.cc.isGrounded : Mathf.Abs(pos.y - ground) >= 0.35f) continue;   // no ar/caindo ou a pico
                // A fighter with no schedule gets next = now, so its first valid step fires
                // immediately.
                if (!stepNext.TryGetValue(f, out var next)) stepNext[f] = next = now;
                if (now < next) continue;
                // Interval goes from 0.34 s at speed 2 or below to 0.17 s at speed 10 or above,
                // times 0.7 when mounted. At speed 6, t = 0.5, giving 0.255 s on foot and about
                // 0.179 s mounted.
                stepNext[f] = now + Mathf.Lerp(0.34f, 0.17f, Mathf.Clamp01((spd - 2f) / 8f)) * (f.mounted ? 0.7f : 1f);
                StepFx(new Vector3(pos.x, pos.y + 0.05f, pos.z), spd, f.mounted);
            }
            // Every 6 seconds, entries for destroyed fighters or fighters no longer in the
            // fighters list are dropped from both dictionaries.
            stepClean -= dt;
            if (stepClean <= 0f)
            {
                stepClean = 6f;
                // Keys are collected into gone first, because removing from a Dictionary while
                // enumerating its Keys throws.
                List<Fighter> gone = null;
                foreach (Fighter f in stepLast.Keys)
                {
                    if (f != null && fighters.Contains(f)) continue;
                    if (gone == null) gone = new List<Fighter>();
                    gone.Add(f);
                }
                if (gone != null) foreach (Fighter f in gone) { stepLast.Remove(f); stepNext.Remove(f); }
            }
        }

        void StepFx(Vector3 p, float spd, bool mounted)
        {
            // hot runs from 0 at speed 3 to 1 at speed 10 and scales mote count and rise.
            float hot = Mathf.Clamp01((spd - 3f) / 7f);
            // On foot at speed 6.5, hot is 0.5 and RoundToInt(1.0) adds 1, giving 3 motes. Mounted
            // at speed 10 or more gives 4 + 2 = 6.
            int n = (mounted ? 4 : 2) + Mathf.RoundToInt(hot * 2f);
            Color c, c2;
            float rise = 1.3f + hot * 1.2f, size = 0.07f, life = 0.45f, grav = 6f;
            int pat = 0;                                                       // 0 pó · 1 folhas · 2 brasas · 3 neve · 4 névoa · 5 fada
            // Checks run in a fixed order: sky, then road, then beach, then the zone switch, and
            // the first match sets the palette.
            if (inSky)
            {
                c = new Color(1f, 1f, 1f, .8f); c2 = new Color(.85f, .92f, 1f, 0f); grav = -.5f;
                life = 0.7f; pat = 3;
            }
            else if (gen.IsRoadAt(p.x, p.z))
            { c = VoxelFactory.Hex("c8b898"); c2 = new Color(.8f, .75f, .65f, 0f); grav = .5f; size = .1f; life = .6f; rise = .6f; }
            else
            {
                Zone z = gen.ZoneAt(p.x, p.z);
                // Beach covers Desert and Pirate zones, Ocean below y = 2.4, and any non-Swamp
                // spot at or below y = 1.6 with water 3 units away along either axis.
                bool beach = z == Zone.Desert || z == Zone.Pirate || (z == Zone.Ocean && p.y < 2.4f) || (p.y <= 1.6f && z != Zone.Swamp && (gen.IsWater(p.x + 3f, p.z) || gen.IsWater(p.x - 3f, p.z) || gen.IsWater(p.x, p.z + 3f) || gen.IsWater(p.x, p.z - 3f)));
                if (beach)                                                         // ANTES dos biomas: praia do Sálvia/da Aurora pisa areia
                { c = VoxelFactory.Hex("e8d49e"); c2 = new Color(.9f, .82f, .6f, 0f); grav = 1.5f; size = .1f; life = .55f; rise = .9f + hot; }
                else switch (z)
                    {
                        case Zone.Swamp: c = VoxelFactory.Hex("4a5a3a"); c2 = VoxelFactory.Hex("2f5a4a"); pat = 4; break;
                        case Zone.Ice:
                            // Ice zones show snow with the fairy effect unless the spot is alpine
                            // and below y = 6; that case reuses the default grass colours.
                            if (!IsAlpineHere(p) || p.y >= 6f) { c = Color.white; c2 = new Color(.85f, .92f, 1f, 0f); grav = 2f; size = .1f; life = .6f; pat = 5; }
                            else { c = VoxelFactory.Hex("6ab858"); c2 = VoxelFactory.Hex("8fd070"); }
                            break;
                        case Zone.Ruins: c = VoxelFactory.Hex("8a8698"); c2 = new Color(.55f, .53f, .62f, 0f); grav = 1f; size = .09f; rise = .7f; break;
                        case Zone.Volcano: c = VoxelFactory.Hex("3a3034"); c2 = new Color(.2f, .18f, .2f, 0f); grav = 1f; size = .09f; pat = 2; break;
                        case Zone.Crystal: c = VoxelFactory.Hex("ffd8f4"); c2 = VoxelFactory.Hex("b8e8ff"); grav = -.3f; life = .6f; pat = 3; break;
                        case Zone.Forest: c = VoxelFactory.Hex("3f8044"); c2 = VoxelFactory.Hex("2f5a30"); pat = 1; break;
                        case Zone.Jungle: c = VoxelFactory.Hex("4fb04a"); c2 = VoxelFactory.Hex("2f8a3a"); pat = 1; break;
                        default: c = VoxelFactory.Hex("6ab858"); c2 = VoxelFactory.Hex("8fd070"); break;
                    }
            }
            // The using block disposes the NetSync.Local() scope when the motes are done, even if
            // a call throws.
            using (NetSync.Local())
            {
                for (int i = 0; i < n; i++)
                {
                    // j lies within radius 0.25. It is the spawn offset and, times 4, the
                    // horizontal velocity of up to 1 unit, while vertical speed is 0.6 to 1 times
                    // rise.
                    Vector2 j = UnityEngine.Random.insideUnitCircle * 0.25f;
                    Vector3 vel = new Vector3(j.x * 4f, UnityEngine.Random.Range(0.6f, 1f) * rise, j.y * 4f);   // jato sempre p/ cima
                    Fx.Mote(p + new Vector3(j.x, 0f, j.y), vel, c, c2,
                            size * UnityEngine.Random.Range(0.8f, 1.3f), life * UnityEngine.Random.Range(0.8f, 1.2f), grav);
                }
                // Dust, pat 0, adds nothing. Leaves appear on 35% of steps and embers on 50%,
                // while snow, mist and fairy always add their motes.
                switch (pat)
                {
                    case 1:    // folhas caindo (floresta/selva) — às vezes
                        if (UnityEngine.Random.value < .35f)
                        {
                            Color l = UnityEngine.Random.value < .5f ? VoxelFactory.Hex("c8a040") : VoxelFactory.Hex("6a9a3a");
                            Fx.Mote(p + Vector3.up * .1f, new Vector3(UnityEngine.Random.Range(-.8f, .8f), 1.8f, UnityEngine.Random.Range(-.8f, .8f)), l, Color.Lerp(l, Color.black, .3f), .12f, 1.1f, 2.2f);
                        }
                        break;
                    case 2:    // brasas (vulcão)
                        if (UnityEngine.Random.value < .5f)
                            Fx.Mote(p + Vector3.up * .1f, new Vector3(UnityEngine.Random.Range(-.4f, .4f), UnityEngine.Random.Range(1.2f, 2.2f), UnityEngine.Random.Range(-.4f, .4f)), VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("ff5a1a"), .05f, .8f, -.5f);
                        break;
                    case 3:    // neve/cristal — traço luminoso
                        Fx.Mote(p + Vector3.up * .15f, new Vector3(UnityEngine.Random.Range(-.3f, .3f), 0.8f, UnityEngine.Random.Range(-.3f, .3f)), Color.white, new Color(.7f, .9f, 1f, 0f), .05f, .7f, -.3f);
                        break;
                    case 4:    // névoa (pântano)
                        for (int i = 0; i < 2; i++)
                            Fx.Mote(p + Vector3.up * .05f, new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), UnityEngine.Random.Range(1.5f, 2.5f), UnityEngine.Random.Range(-1.2f, 1.2f)), VoxelFactory.Hex("5a6a4a"), VoxelFactory.Hex("3a4a3a"), .07f, .4f, 9f);
                        break;
                    case 5:    // fada luminosa (gelo)
                        Fx.Mote(p + Vector3.up * .1f, new Vector3(UnityEngine.Random.Range(-.6f, .6f), 1.4f, UnityEngine.Random.Range(-.6f, .6f)), Color.white, new Color(1f, 1f, 1f, 0f), .06f, .9f, 1.2f);
                        break;
                }
            }
        }

        /// <summary>
        /// A spot counts as alpine when AlpsMask exceeds 0.5.
        /// </summary>
        bool IsAlpineHere(Vector3 p) => WorldGen.AlpsMask(p.x, p.z) > 0.5f;       // masso alpino (cordilheira/domo/halo)

        void OpenSmithDialog()
        {
            var d = new Dialog { title = "Ferreira Hana", color = VoxelFactory.Hex("ff9a3c"),
                text = "Aqui você cria a SUA arma, voxel por voxel!\nCada bloco gasta um material e um pouco de ouro. Minérios de lugares perigosos e metais de chefes rendem armas mais raras.\n<color=#8af0ff>Celestium</color> (dos chefes) forja itens <color=#8af0ff>CELESTIAIS</color>." };
            // Forging clears the dialog before opening the forge. The pickaxe entry leaves dialog
            // management to OpenPickaxeDialog.
            d.Add("Forjar do zero", () => { dialog = null; OpenForge(); });
            d.Add("Picaretas (" + PickaxeName(Save.pickaxe) + ")", () => { OpenPickaxeDialog(); });
            // Opening the inventory also selects tab 0.
            d.Add("Ver meus minérios", () => { dialog = null; showInv = true; invTab = 0; });
            d.Add("Fechar", Close);
            dialog = d;
        }

        // ---------------------------------------------------------- forja
        void OpenForge()
        {
            showForge = true;
            forgeType = Save.weapon;                      // já abre na arma que traz
            // A template with metal 13 is loaded only when no grid exists yet. Later openings keep
            // the edited grid even though forgeType is reset to Save.weapon.
            if (forgeGrid == null) LoadTemplate(forgeType, 13);
            forgeDirty = true; EnsureForgePreview();
        }

        void LoadTemplate(int type, int metal)
        {
            forgeGrid = Template(type, metal);
            // The name combines the weapon base name with the material name after any "Minério de
            // " text is removed.
            forgeName = ItemGen.WeaponBase[type] + " de " + Materials.Names[metal].Replace("Minério de ", "");
            // Marking the grid dirty makes the next UpdateForgePreview rebuild the model.
            forgeDirty = true;
        }

        static int[,] Template(int type, int metal)
        {
            // The grid is 7 columns by 20 rows, column 3 is the centre, row 0 is the grip end, and
            // -1 marks an empty cell. Other cell values are material indices.
            int w = 7, h = 20;
            var g = new int[w, h];
            for (int x = 0; x < w; x++) for (int y = 0; y < h; y++) g[x, y] = -1;
            int mid = 3, leather = 1, gold = 11;
            // Type 0 and any unlisted type fall to the default sword.
            switch (type)
            {
                case 1:    // espada larga
                    for (int y = 0; y < 12; y++) g[mid, y] = leather;
                    for (int y = 12; y < 18; y++) for (int x = 0; x < w; x++) g[x, y] = metal;
                    g[mid, 18] = metal; break;
                case 2:    // martelo de guerra
                    for (int y = 0; y < 15; y++) g[mid, y] = leather;
                    g[2, 15] = gold; g[4, 15] = gold;
                    for (int y = 16; y < 19; y++) for (int x = 2; x <= 4; x++) g[x, y] = 6;
                    g[mid, 19] = 6; break;
                case 3:    // lança (ponta fina lá em cima)
                    // lw gives the single column filled in each row, so it needs exactly h = 20
                    // entries.
                    var lw = new[] { 5, 4, 4, 3, 3, 3, 3, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 5 };
                    for (int y = 0; y < h; y++) g[lw[y], y] = metal;
                    for (int y = 8; y < 12; y++) g[2, y] = leather; break;
                case 4:    // machado de batalha
                    for (int y = 0; y < 11; y++) { g[mid, y] = metal; g[4, y] = metal; }
                    for (int x = 0; x < 3; x++) for (int y = 1; y < 4; y++) g[x, y] = leather;
                    g[5, 9] = gold; break;
                case 5:    // claymore (pesada e longa)
                    for (int y = 0; y < 16; y++) g[mid, y] = leather;
                    g[2, 16] = metal; g[4, 16] = metal; g[2, 17] = metal; g[4, 17] = metal; g[mid, 17] = 8; g[mid, 18] = 6; g[mid, 19] = 5; break;
                case 6:    // escudo
                    for (int x = 1; x < 6; x++) for (int y = 1; y < 8; y++) g[x, y] = y < 3 ? leather : metal;
                    for (int x = 1; x < 6; x += 2) g[x, 8] = metal;
                    g[mid, 5] = gold; break;
                case 7:    // manopla de artilheiro
                    // The for loop covers only the first statement. The two cells at row 1 are set
                    // once, after the loop.
                    for (int x = 1; x < 6; x++) g[x, 0] = leather; g[1, 1] = leather; g[5, 1] = leather;   // base + parafusos
                    // The centre shaft fills rows 2 to 13, and the side columns 2 and 4 fill only
                    // rows 2 to 10.
                    for (int y = 2; y < 14; y++) { g[mid, y] = metal; if (y < 11) { g[2, y] = metal; g[4, y] = metal; } }
                    g[mid, 14] = metal; break;                                       // braço + cano
                default:   // espada
                    for (int y = 0; y < 5; y++) g[mid, y] = leather;
                    for (int x = 1; x <= 5; x++) g[x, 5] = gold;
                    for (int y = 6; y < 18; y++) { g[mid, y] = metal; if (y < 17) g[4, y] = metal; }
                    g[mid, 18] = metal; break;
            }
            return g;
        }

        // camareiro de verdade: cena numa posição remota + 1 câmera que filma pra textura
        void EnsureForgePreview()
        {
            // Built once. The scene is placed far from the world at (3000, -400, 3000) and
            // parented to root, and the camera, clipping at 8 units, sees only the preview.
            if (forgePreviewRoot != null) return;
            forgePreviewRoot = new GameObject("ForgePreview").transform;
            forgePreviewRoot.SetParent(root, false);
            forgePreviewRoot.position = new Vector3(3000f, -400f, 3000f);

            forgePreviewHolder = VoxelFactory.Pivot(forgePreviewRoot, Vector3.zero, "Holder");
            var camO = new GameObject("ForgeCam"); camO.transform.SetParent(forgePreviewRoot, false);
            camO.transform.localPosition = new Vector3(0f, 0.1f, -2.4f);
            // The camera stays disabled so it renders only when UpdateForgePreview calls Render,
            // into the 512x512 texture with a 16-bit depth buffer.
            forgeCam = camO.AddComponent<Camera>(); forgeCam.enabled = false;
            forgeCam.clearFlags = CameraClearFlags.SolidColor;
            forgeCam.backgroundColor = new Color(0.07f, 0.06f, 0.12f, 1f);
            forgeCam.fieldOfView = 40f; forgeCam.nearClipPlane = 0.1f; forgeCam.farClipPlane = 8f;
            forgeRT = new RenderTexture(512, 512, 16) { name = "ForgeRT" };
            forgeCam.targetTexture = forgeRT;
            var lo = new GameObject("ForgeLight"); lo.transform.SetParent(forgePreviewRoot, false);
            lo.transform.localPosition = new Vector3(-1f, 1.5f, -2f);
            var l = lo.AddComponent<Light>(); l.type = LightType.Point; l.range = 6f; l.intensity = 2.2f;
            l.color = new Color(1f, 0.92f, 0.82f);
        }

        void UpdateForgePreview()
        {
            if (forgePreviewRoot == null || forgeCam == null) return;
            // The weapon is rebuilt only when dirty: old children are cleared and a fresh pivot is
            // built from the serialized grid.
            if (forgeDirty)
            {
                forgeDirty = false;
                ClearChildren(forgePreviewHolder);
                var p = VoxelFactory.Pivot(forgePreviewHolder, Vector3.zero, "p");
                ForgedWeapon.Build(p, forgeType, ForgedWeapon.Serialize(forgeGrid));
                // Types 4, 6 and 7 are tilted +90 degrees in X and all others -90. Types 4 and 6
                // are scaled 2.6, type 7 is scaled 2, and the rest 1.35.
                p.localRotation = (forgeType == 4 || forgeType == 6 || forgeType == 7) ? Quaternion.Euler(90f, 0f, 0f) : Quaternion.Euler(-90f, 0f, 0f);   // machado/escudo/manopla já nascem de frente
                p.localScale = Vector3.one * (forgeType == 4 || forgeType == 6 ? 2.6f : forgeType == 7 ? 2f : 1.35f);
                // recentraliza em cima do holder
                var lb = new Bounds(p.position, Vector3.zero);
                foreach (var r in p.GetComponentsInChildren<Renderer>()) lb.Encapsulate(r.bounds);
                p.position -= (lb.center - forgePreviewHolder.position);
            }
            // Spin uses unscaled time, so the preview keeps turning at 50 degrees per second while
            // the game is paused.
            forgePreviewHolder.localRotation = Quaternion.Euler(0f, Time.unscaledTime * 50f, 0f);
            // RenderSettings.fog is global, so it is switched off only around this Render call and
            // then restored for the main camera.
            bool wasFog = RenderSettings.fog; RenderSettings.fog = false;
            forgeCam.Render();
            RenderSettings.fog = wasFog;
        }
    }
}
