/*
 * Builds and runs faction life on the main map, and provides the hand-made building helpers for
 * the crystal cathedral. BuildFactionLife fills soldierSlots with guard and patrol posts around
 * each capital and places the heralds and the dock recruiter. UpdateFactions then reads those
 * slots every half second to spawn or remove soldiers by player distance. OnSoldierDeath pays
 * honor, gold and XP for player kills. The dialog methods change Save.faction and Save.honor and
 * then save. The rest turns local coordinates, letter art and ring math into SB blocks, seats and
 * lights.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// One persistent spawn post. f holds the live soldier or null, respawnAt gates the next
        /// spawn after a death, and route[0] is both the spawn point and the distance reference
        /// while no soldier exists.
        /// </summary>
        class SoldierSlot
        { public int faction; public bool guard; public Vector3[] route; public Fighter f; public float respawnAt; }

        // ------------ facções: vida no mapão (soldados, guardas, conflito) ------------
        void BuildFactionLife()
        {
            // Clearing first means a rebuild replaces the posts instead of adding a second copy of
            // every slot.
            soldierSlots.Clear();
            var heraldNames = new[] { "Arauto Solenne", "Arauta Brasa", "Arauto Noctis" };
            for (int f = 0; f < WorldGen.Capitals.Length; f++)
            {
                // The loop variable is shared by every closure created in the loop, so the herald
                // callback captures this per-iteration copy instead.
                int fi = f;
                Vector2 capC = WorldGen.Capitals[f];
                Color heraldC = WorldGen.FactionColors[f];
                // Points from the capital toward the world origin. side is that direction rotated
                // 90 degrees counterclockwise.
                Vector2 outward = -capC.normalized;
                Vector2 side = new Vector2(-outward.y, outward.x);
                // The herald stands 10 units toward the origin from the capital centre and 4 units
                // to the side.
                Vector2 hp = capC + outward * 10f + side * 4f;
                MakeNpc(heraldNames[f], WorldGen.FactionNames[f],
                    new Vector3(hp.x, gen.Ground(hp.x, hp.y), hp.y),
                    new CharacterLook
                    {
                        gender = f == 1 ? 1 : 0, hairStyle = 3 + f,
                        hairO = C("2b2233"), skinO = C("dca27a"), eyeO = heraldC,
                        outfitO = heraldC * 0.8f, accentO = C("d9b75a"), accessory = 1
                    },
                    () => OpenHerald(fi));
                // guardas andando em torno da própria capital
                float baseDeg = WorldGen.CapitalBaseDeg(f);
                // Guards sit at radius 64 on the four compass directions from baseDeg. Only g == 0
                // gets both signs, so each capital has 5 single-point guard posts: a pair flanking
                // the first direction and one on each of the other three.
                for (int g = 0; g < 4; g++)
                {
                    float a = (baseDeg + g * 90f) * Mathf.Deg2Rad;
                    Vector2 r = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    for (int sign = -1; sign <= 1; sign += 2)
                    {
                        if (g != 0 && sign > 0) continue;
                        // The sign shifts the post 3.2 units along the tangent, so the g == 0 pair
                        // stands 6.4 units apart.
                        Vector2 gp = capC + r * 64f + new Vector2(-r.y, r.x) * 3.2f * sign;
                        soldierSlots.Add(new SoldierSlot { faction = f, guard = true, route = new[] { V3(gp) } });
                    }
                }
                // patrulheiros: uma perna saindo da capital até a fronteira e voltando
                var capitalGate = capC + outward * 66f;           // logo atrás da porta principal
                // Lies on the far side of the capital from capitalGate, at radius 180 scaled by
                // WorldGen.S along the capital's own direction.
                Vector2 outer = capC.normalized * 180f * WorldGen.S;
                // Wraps from index 2 back to 0, so each faction's long patrol heads toward the
                // next capital in turn.
                Vector2 nextCap = WorldGen.Capitals[(f + 1) % 3];
                Vector2 nextOuter = nextCap.normalized * 180f * WorldGen.S;
                // Two patrol lanes, offset 2 units to either side of the leg. Together with the
                // guards, this gives 7 slots per capital.
                for (int lane = 0; lane < 2; lane++)
                {
                    Vector2 off = new Vector2(-outward.y, outward.x) * (lane == 0 ? -2f : 2f);
                    var route = new List<Vector3>();
                    if (lane == 0)
                    {
                        route.Add(V3(capitalGate + off));                                        // dentro da porta
                        route.Add(V3(Vector2.Lerp(capitalGate, outer, 0.5f) + off));             // meio da perna
                        route.Add(V3(outer + off));                                              // território da própria facção
                        // Normalizing the sum of the two outer points gives the direction halfway
                        // between them, pushed slightly past them to radius 185. This waypoint has
                        // no lane offset.
                        route.Add(V3((outer + nextOuter).normalized * 185f * WorldGen.S));             // cruza até a fronteira com a facção vizinha
                        route.Add(V3(outer + off));                                              // volta pra casa
                    }
                    else
                    {
                        // Lane 1 never reaches the border. It runs from the gate to points 35% and
                        // 70% of the way toward outer.
                        route.Add(V3(capitalGate + off));
                        route.Add(V3(Vector2.Lerp(capitalGate, outer, 0.35f) + off));
                        route.Add(V3(Vector2.Lerp(capitalGate, outer, 0.7f) + off)); // descanso no meio da perna
                    }
                    soldierSlots.Add(new SoldierSlot { faction = f, guard = false, route = route.ToArray() });
                }
            }
            // recrutadora das facções no porto
            var dock = gen.docks[0];
            // Direction from the dock landing toward the origin, passed through Combat.Flat before
            // normalizing. The recruiter stands 5 units along it and 3 units to the side, using
            // the cross product with up.
            Vector3 dir = Combat.Flat(-dock.land).normalized;
            Vector3 p = dock.land + dir * 5f - Vector3.Cross(Vector3.up, dir) * 3f;
            MakeNpc("Recrutadora Ylva", "Facções de Valhar",
                new Vector3(p.x, gen.Ground(p.x, p.z), p.z),
                new CharacterLook { gender = 1, hairStyle = 8, hairO = C("e8edf5"), skinO = C(""), eyeO = C(""), outfitO = C(""), accentO = C("d9b75a"), accessory = 1 },
                () => OpenFactionChoice(true));
        }

        /// <summary>
        /// Maps a map-plane point to world space, with 2D y becoming world z and the height set
        /// 0.15 above the sampled ground.
        /// </summary>
        Vector3 V3(Vector2 p) { return new Vector3(p.x, gen.Ground(p.x, p.y) + 0.15f, p.y); }

        /// <summary>
        /// Drops all soldier posts without destroying any live fighters they reference, and resets
        /// pendingRealm to -1.
        /// </summary>
        void ClearFactions()
        {
            soldierSlots.Clear();
            pendingRealm = -1;
        }

        // soldados surgem e somem conforme a distância do jogador
        void UpdateFactions(Vector3 pp)
        {
            // garante que o jogador está no time certo
            if (player != null && player.team != PlayerTeam && gen != null)
                player.team = PlayerTeam;
            // The team correction above runs on every call. The spawn logic below runs only in
            // realm 1 and outside dungeons.
            if (gen == null || gen.realm != 1 || inDungeon) return;
            factionTimer -= Time.deltaTime;
            if (factionTimer > 0f) return;
            // Throttles the slot scan to once every 0.5 seconds of frame time.
            factionTimer = 0.5f;
            foreach (var s in soldierSlots)
            {
                // A dead soldier frees its slot. Guards come back after 45 seconds, patrollers
                // after 70.
                if (s.f != null && !s.f.IsAlive) { s.f = null; s.respawnAt = Time.time + (s.guard ? 45f : 70f); }
                // While a soldier lives, distance follows the soldier itself. Once it is gone,
                // distance is measured from the spawn point.
                float d = s.f != null ? Combat.Flat(s.f.transform.position - pp).magnitude : Combat.Flat(s.route[0] - pp).magnitude;
                // Spawning needs a distance below 110 but removal needs more than 150, so a player
                // hovering near one threshold does not make a soldier appear and vanish
                // repeatedly. The lower bound of 14 keeps spawns from popping in right beside the
                // player.
                if (s.f != null)
                {
                    // libera se está longe e ninguém está mexendo com ele
                    bool busy = s.f.lastAttacker != null && Time.time - s.f.lastHurtTime < 6f;
                    // Removing the soldier from fighters before Destroy keeps the shared list free
                    // of destroyed objects. A soldier hurt by someone in the last 6 seconds is
                    // kept even when far away.
                    if (d > 150f && !busy) { fighters.Remove(s.f); Destroy(s.f.gameObject); s.f = null; }
                }
                else if (Time.time >= s.respawnAt && d < 110f && d > 14f)
                    s.f = SpawnSoldier(s);
            }
        }

        /// <summary>
        /// Creates a soldier at the slot's first waypoint, under root, registers it in fighters and
        /// returns it so the slot can hold it.
        /// </summary>
        Fighter SpawnSoldier(SoldierSlot s)
        {
            Vector3 p = s.route[0];
            p.y = gen.Ground(p.x, p.z) + 0.15f;
            var go = new GameObject("Soldado");
            go.transform.SetParent(root, true);
            go.transform.position = p;
            var f = go.AddComponent<Fighter>();
            // A private Random seeded by one draw from rng fixes this soldier's look, weapon,
            // level and name together.
            var rnd = new System.Random(rng.Next());
            var look = RandomElfLook(rnd);
            Color fc = WorldGen.FactionColors[s.faction];
            look.outfitO = fc * 0.75f;
            look.accentO = fc;
            var weaponId = rnd.Next(18);
            int arch = s.guard ? 2 : 1;
            // Patrollers roll level 16 to 25 and guards 20 to 29.
            int lvl = Mathf.Clamp(16 + rnd.Next(0, 10) + (s.guard ? 4 : 0), 1, 40);
            string nm = SoldierNames[rnd.Next(SoldierNames.Length)] + " " + (s.faction == 0 ? "do Sol" : s.faction == 1 ? "Rubro" : "da Lua");
            // Team ids are 21 plus the faction index, so 21, 22 or 23. The route is handed to
            // PatrolBrain with different numeric settings for guards and patrollers.
            f.Init(nm, 21 + s.faction, fc, look, weaponId, new PatrolBrain(new BotBrain(arch), s.route, s.guard ? 13f : 16f, s.guard ? 20f : 34f),
                   s.guard, false);
            // Stats scale 7% per level above 1. At level 20, sc = 1 + 0.07 * 19 = 2.33, so a guard
            // gets weapon MaxHp * 0.55 * 2.33 * 1.4 and damageMult 2.33 * 0.95.
            float sc = 1f + 0.07f * (lvl - 1);
            f.level = lvl; f.maxHp = f.weapon.MaxHp * 0.55f * sc * (s.guard ? 1.4f : 1f); f.hp = f.maxHp;
            f.damageMult = sc * (s.guard ? 0.95f : 0.8f);
            Vector3 toCenter = Combat.Flat(-p).normalized;
            // Faces the world origin, falling back to forward when the spawn sits almost exactly
            // on it.
            f.facing = toCenter.sqrMagnitude > 0.01f ? toCenter : Vector3.forward;
            fighters.Add(f);
            return f;
        }

        /// <summary>
        /// Linear scan over every slot, matching by reference.
        /// </summary>
        bool IsSoldier(Fighter f)
        {
            foreach (var s in soldierSlots) if (s.f == f) return true;
            return false;
        }

        /// <summary>
        /// Returns false for fighters that do not belong to a soldier slot, leaving them to other
        /// handling. The slot still references the victim here. The next UpdateFactions pass sees
        /// it as dead, nulls it and schedules the respawn.
        /// </summary>
        bool OnSoldierDeath(Fighter victim, Fighter killer)
        {
            if (!IsSoldier(victim)) return false;
            // morto de verdade: some de vez; o respawn agenda quando liberta
            StartCoroutine(RemoveLater(victim, 1.6f));
            if (killer == player && player != null)
            {
                Vector3 sp = victim.transform.position;
                // A level-20 kill gives 18 honor, 52 to 61 gold, 150 XP and 75 weapon XP.
                int gainHonor = 8 + victim.level / 2;
                int gainGold = 12 + victim.level * 2 + rng.Next(10);
                int xp = 30 + victim.level * 6;
                Save.honor += gainHonor; Save.pvpKills++; Save.gold += gainGold;
                // The faction index is clamped to 0–2, so a player with no faction (0) gets color
                // index 0.
                Fx.Text("+" + gainHonor + " honra", sp + Vector3.up * 3.4f, WorldGen.FactionColors[Mathf.Clamp(Save.faction - 1, 0, 2)], 1.1f, 1.5f);
                Fx.Text("+" + gainGold + " ouro", sp + Vector3.up * 2.6f, Gui.Accent, 0.9f, 1.3f);
                GainXp(xp);
                GainWeaponXp(xp / 2);
                // 12% chance to drop equipment at the victim's level.
                if (rng.NextDouble() < 0.12)
                {
                    var rar = ItemGen.RollRarity(rng, victim.level, false, true, false);
                    DropItem(ItemGen.Equipment(rng, victim.level, rar, null), sp);
                }
                // Rank before the kill is computed by removing the honor just gained, so the
                // banner fires only when this kill crosses a rank boundary.
                string prev = RankOf(Save.honor - gainHonor), now = RankOf(Save.honor);
                if (prev != now)
                {
                    Fx.Banner("NOVA PATENTE: " + now.ToUpperInvariant(), WorldGen.FactionNames[Mathf.Clamp(Save.faction - 1, 0, 2)], Gui.Accent, 3f);
                    Sfx.Play(Snd.Victory, 0.7f, 1.1f);
                }
                // Saves after every kill the player makes.
                WorldSave.Save();
            }
            return true;
        }

        void OpenFactionChoice(bool atRecruiter)
        {
            var d = new Dialog { title = atRecruiter ? "Recrutadora Ylva  -  Facções de Valhar" : "Escolha sua facção", color = new Color(1f, 0.55f, 0.45f) };
            // Save.faction is 1-based, and 0 means no faction yet.
            if (Save.faction > 0)
            {
                d.text = "Você já luta pela " + WorldGen.FactionNames[Save.faction - 1] + " (" + RankOf(Save.honor) + ", " + Save.honor + " de honra).\nTrocar de facção custa 500 de ouro e zera sua honra.";
                for (int f = 0; f < 3; f++)
                {
                    if (f == Save.faction - 1) continue;
                    int fi = f;
                    d.Add("Trocar para " + WorldGen.FactionNames[f] + " (500)", () =>
                    {
                        // Gold is checked when the option is chosen, not when the dialog opens.
                        // When short of gold it only beeps and the dialog stays open.
                        if (Save.gold < 500) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
                        // Honor is reset before JoinFaction, which also saves, so the cost and the
                        // reset are written together.
                        Save.gold -= 500; Save.honor = 0; JoinFaction(fi);
                    });
                }
                d.Add("Fechar", Close);
            }
            else
            {
                d.text = "Três facções disputam as Terras de Valhar. Fora das capitais, soldados e jogadores das outras facções vão te atacar.\n" +
                         "Abates rendem honra, patentes e recompensas no arauto da sua capital.\n" +
                         "Ordem do Sol: paladinos dourados do norte  •  Legião Rubra: guerreiros do sudoeste  •  Clã da Lua: caçadores do sudeste.";
                d.Add(WorldGen.FactionNames[0], () => JoinFaction(0));
                d.Add(WorldGen.FactionNames[1], () => JoinFaction(1));
                d.Add(WorldGen.FactionNames[2], () => JoinFaction(2));
                d.Add("Decidir depois", Close);
            }
            dialog = d;
        }

        /// <summary>
        /// Stores the 0-based index as f + 1, updates the player's team, plays the join effects and
        /// saves.
        /// </summary>
        void JoinFaction(int f)
        {
            dialog = null;
            Save.faction = f + 1;
            if (player != null) player.team = PlayerTeam;
            Color fc = WorldGen.FactionColors[f];
            Fx.Banner("BEM-VINDO À " + WorldGen.FactionNames[f].ToUpperInvariant(), "sua capital é seu ponto de renascimento em Valhar", fc, 3.2f);
            Sfx.Play(Snd.Gong, 0.8f, 1f);
            if (player != null) Fx.Pillar(player.transform.position, fc, 12f, 1.4f, 0.9f);
            AddChat("Sistema", "Você entrou para a " + WorldGen.FactionNames[f] + ". Siga as estradas até a sua capital.", fc);
            WorldSave.Save();
        }

        /// <summary>
        /// Players who are not members get a short dialog. Only a player with no faction is offered
        /// to join here; members of other factions get only a warning.
        /// </summary>
        void OpenHerald(int f)
        {
            Color fc = WorldGen.FactionColors[f];
            var d = new Dialog { title = WorldGen.FactionNames[f], color = fc };
            if (Save.faction != f + 1)
            {
                d.text = Save.faction == 0
                    ? "Viajante sem bandeira! Junte-se à " + WorldGen.FactionNames[f] + " e esta capital será seu lar."
                    : "Um inimigo da " + WorldGen.FactionNames[Save.faction - 1] + " ousa falar comigo? Os guardas estão de olho em você.";
                if (Save.faction == 0) d.Add("Juntar-se à " + WorldGen.FactionNames[f], () => JoinFaction(f));
                d.Add("Fechar", Close);
                dialog = d;
                return;
            }
            d.text = "Patente: " + RankOf(Save.honor) + "   •   Honra: " + Save.honor + "   •   Abates: " + Save.pvpKills + "\nTroque honra por equipamento forjado nas nossas armarias.";
            // Reward levels start from at least 1. Epic items roll 2 levels higher and legendary
            // items 4 levels higher.
            int lv = Mathf.Max(1, Save.level);
            d.Add("Equipamento raro (150 honra)", () => BuyHonor(150, lv, Rarity.Rare));
            d.Add("Equipamento épico (400 honra)", () => BuyHonor(400, lv + 2, Rarity.Epic));
            d.Add("Equipamento lendário (1000 honra)", () => BuyHonor(1000, lv + 4, Rarity.Legendary));
            // Resting restores full HP and closes the dialog.
            d.Add("Descansar (cura)", () => { if (player != null) player.hp = player.maxHp; Sfx.Play(Snd.Blink, 0.7f, 1.2f, 0.06f); Close(); });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Spends honor for one generated item at the given level and rarity. When honor is short,
        /// the dialog stays open and nothing is spent. On success it saves and closes the dialog.
        /// </summary>
        void BuyHonor(int cost, int level, Rarity rar)
        {
            if (Save.honor < cost)
            {
                Sfx.Play(Snd.Beep, 0.6f, 0.6f);
                Fx.Text("Honra insuficiente", player.transform.position + Vector3.up * 2.6f, Color.white, 0.9f, 1.2f);
                return;
            }
            Save.honor -= cost;
            GiveItem(ItemGen.Equipment(rng, level, rar, null), player.transform.position);
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f);
            WorldSave.Save();
            dialog = null;
        }

        // marcador de zona segura/PvP no topo da tela (só no mapão)
        void DrawRealmTag()
        {
            // Shown only on the main map outside dungeons, with a player present.
            if (gen == null || gen.realm != 1 || player == null || inDungeon) return;
            Vector3 pp = player.transform.position;
            int nearC = gen.NearestCapital(pp.x, pp.z, out float dCap);
            string label; Color col;
            // Checks run in order inside a 46-unit radius: the player's own capital is safe, and
            // any other capital is enemy. With no faction, Save.faction - 1 is -1 and never
            // matches, so every capital reads as enemy. Outside capitals, the ocean zone comes
            // next, and everything else is PvP.
            if (dCap < 46f && nearC == Save.faction - 1) { label = "ZONA SEGURA  •  " + WorldGen.FactionNames[nearC]; col = new Color(0.55f, 1f, 0.6f); }
            else if (dCap < 46f) { label = "CAPITAL INIMIGA  •  " + WorldGen.FactionNames[nearC]; col = new Color(1f, 0.55f, 0.3f); }
            else if (curZone == Zone.Ocean) { label = "MAR DE VALHAR"; col = new Color(0.7f, 0.9f, 1f); }
            else { label = "ZONA PVP" ; col = new Color(1f, 0.35f, 0.32f); }
            // A 380-wide bar centred horizontally near the top of the screen. The faction line
            // below is 120 units wider.
            var bar = new Rect(Gui.W / 2f - 190f, 14f, 380f, 30f);
            Gui.Box(bar, new Color(0, 0, 0, 0.55f), Color.clear);
            Gui.Text(new Rect(bar.x + 8, bar.y + 2, bar.width - 16, 26), label, 17, col, TextAnchor.MiddleCenter, 2);
            string tag = Save.faction > 0
                ? WorldGen.FactionNames[Save.faction - 1] + "  •  " + RankOf(Save.honor) + "  •  " + Save.honor + " honra"
                : "sem facção (fale com Ylva no porto)";
            Gui.Text(new Rect(bar.x - 60, bar.yMax + 2, bar.width + 120, 22), tag, 15, Save.faction > 0 ? WorldGen.FactionColors[Save.faction - 1] : Color.white, TextAnchor.UpperCenter, 2);
        }

        /// <summary>
        /// Reserves a 62-unit radius around the cathedral.
        /// </summary>
        void ReserveCathedral() { Reserve(CathedralPos.x, CathedralPos.z, 62f); }

        // cores de cada bloco da Catedral Cristalina (null = fora do jardim)
        Color? CathedralFloor(float x, float z)
        {
            // Returns null beyond CathGarden. Otherwise the first matching region wins, so the
            // nave, narthex, paths and ring are tested before the wall and garden.
            float dx = x - CathedralPos.x, dz = z - CathedralPos.z;
            float rr = Mathf.Sqrt(dx * dx + dz * dz);
            if (rr > CathGarden) return null;
            // Two-unit checkerboard in world coordinates. At x = 3, z = 1, floor(1.5) + floor(0.5)
            // = 1 is odd, so w is false.
            bool w = ((Mathf.FloorToInt(x / 2f) + Mathf.FloorToInt(z / 2f)) & 1) == 0;
            // nave: x de -47 a 48, z de -29 a 28
            if (dx > -47 && dx < 49 && Mathf.Abs(dz) < 29)
                return w ? C("efe9dc") : C("ffffff");
            // narthex de entrada
            if (dx < -44 && Mathf.Abs(dz) < 24)
                return w ? C("f1ebde") : C("ffffff");
            // caminhos calçados em cruz
            if (Mathf.Abs(dz) < 3f || Mathf.Abs(dx - 10f) < 2.5f)
                return w ? C("f1ebde") : C("ffffff");
            // anel calçado
            if (rr > 49.5f && rr < 53f)
                return w ? C("f1ebde") : C("ffffff");
            // muro de mármore
            if (rr > 56.8f)
                return C("cfc8ba");
            // jardim
            float n = Mathf.PerlinNoise(x * 0.09f + 11f, z * 0.09f + 5f);
            // The Perlin threshold of 0.62 splits the garden into two greens.
            return n > 0.62f ? C("74b664") : C("66ad5a");
        }

        // ------------ arte à mão: catedral cristalina ------------

        // bloco no sistema de coordenadas local da catedral
        void K(float u, float y, float v, float su, float sy, float sv, Color c, bool collide = true, bool glow = false)
        {
            // Offsets u and v by kOrigin on x and z. y is passed unchanged.
            SB(kOrigin.x + u, y, kOrigin.z + v, su, sy, sv, c, collide, glow);
        }

        /// <summary>
        /// Maps one art letter to a pane color. Any other character gives a blue checkerboard by
        /// the parity of row plus column.
        /// </summary>
        static Color GlassCol(char ch, int r = 0, int c = 0)
        {
            switch (ch)
            {
                case 'y': return VoxelFactory.Hex("ffd34d");
                case 'r': return VoxelFactory.Hex("d8303a");
                case 'g': return VoxelFactory.Hex("2fb85a");
                case 'o': return VoxelFactory.Hex("b8692a");
                case 'p': return VoxelFactory.Hex("8a4ad8");
                case 'w': return VoxelFactory.Hex("f4f0ff");
                case 's': return VoxelFactory.Hex("ffd0a8");
                case 'c': return VoxelFactory.Hex("3ab8e8");
                case 'b': return VoxelFactory.Hex("1e3aa8");
                default: return ((r + c) & 1) != 0 ? VoxelFactory.Hex("1e36a0") : VoxelFactory.Hex("2a4ad8");
            }
        }

        // uma fileira de vitrais de mosaico: bordas de chumbo, panos coloridos e emissivos.
        // alongU: a fileira corre em U a partir de (u,v); senão em V.
        void Vitral(float u, float y0, float v, bool alongU, string[] art, float px = 0.45f, float wallT = 0.4f)
        {
            // along: se a fileira corre no eixo U, largura está em U e espessura em V
            void P(float lat, float y, float sl, float sy, float depth, Color o, bool glow)
            {
                // Places a block with its lateral size on U or V depending on alongU. Depth goes
                // on the other horizontal axis.
                if (alongU) K(u + lat, y, v, sl, sy, depth, o, false, glow);
                else K(u, y, v + lat, depth, sy, sl, o, false, glow);
            }
            // The column count comes from the first row, so every art row is indexed as if it had
            // that length.
            int rows = art.Length, cols = art[0].Length;
            float W = cols * px, H = rows * px;
            var edge = C("24202e");
            var gold = C("e2dacb");
            // A dark backing slab slightly larger than the mosaic shows through the gaps between
            // panes as leading.
            P(0f, y0 - 0.05f, W + 0.1f, H + 0.1f, wallT + 0.04f, edge, false);
            for (int r = 0; r < rows; r++)
            {
                // The top rows are trimmed to form an arch. With 9 columns, row 0 keeps columns 3
                // to 5 (3 panes) and row 1 keeps columns 2 to 6 (5 panes).
                int from = r == 0 ? (cols - 3) / 2 : r == 1 ? (cols - 5) / 2 : 0;
                for (int c = from; c < cols - from; c++)
                {
                    // Columns are centred on u or v. Row 0 goes highest, because y counts up from
                    // the last row.
                    float lat = (c - (cols - 1) / 2f) * px;
                    float y = y0 + (rows - 1 - r) * px;
                    // Each pane is 0.06 smaller than its cell and deeper than the backing, so it
                    // stands proud and glows.
                    P(lat, y + 0.03f, px - 0.06f, px - 0.06f, wallT + 0.1f, GlassCol(art[r][c], r, c), true);
                }
            }
            // moldura da janela
            P(-W / 2f - 0.15f, y0 - 0.2f, 0.3f, H + 0.3f, wallT + 0.5f, gold, false);
            P(W / 2f + 0.15f, y0 - 0.2f, 0.3f, H + 0.3f, wallT + 0.5f, gold, false);
            // Bottom sill and top bar. They span wider than the side posts so the corners close.
            P(0f, y0 - 0.35f, W + 0.7f, 0.3f, wallT + 0.6f, gold, false);
            P(0f, y0 + H, W + 0.5f, 0.3f, wallT + 0.5f, gold, false);
        }

        // rosácea circular grande de mosaico (normalU: o plano da janela é u=const, no eixo V)
        void RoseWindow(float u, float yc, float v, bool normalU, int R, float px = 0.45f, float wallT = 0.4f)
        {
            // Here normalU chooses the opposite axis mapping from Vitral. When it is true, the
            // lateral size lies along V.
            void P(float lat, float y, float sl, float sy, float depth, Color o, bool glow)
            {
                if (normalU) K(u, y, v + lat, depth, sy, sl, o, false, glow);
                else K(u + lat, y, v, sl, sy, depth, o, false, glow);
            }
            string[] pet = { "d8303a", "2a4ad8", "ffd34d", "2fb85a", "8a4ad8", "3ab8e8" };
            var edge = C("24202e");
            var gold = C("d9b75a");
            // A square backing, (2R + 1) panes on a side, centred on yc.
            P(0f, yc - R * px - 0.1f, (2 * R + 1) * px + 0.2f, (2 * R + 1) * px + 0.2f, wallT + 0.04f, edge, false);
            for (int a = -R; a <= R; a++)
            {
                for (int b = -R; b <= R; b++)
                {
                    // Radius is normalized by R. The 1.02 tolerance keeps edge cells that fall
                    // just outside the exact circle.
                    float rr = Mathf.Sqrt(a * a + b * b) / R;
                    if (rr > 1.02f) continue;
                    Color c; bool glow = true;
                    // ang runs from 0 to 1 around the circle. It is split into 12 sectors, and
                    // frac is the position within the current sector.
                    float ang = Mathf.Atan2(b, a) / (2f * Mathf.PI) + 0.5f;
                    int seg = Mathf.FloorToInt(ang * 12f) % 12;
                    float frac = ang * 12f - Mathf.Floor(ang * 12f);
                    // Bands from the outside in: a gold rim above 0.9, a yellow centre below 0.16,
                    // inner petals paired by seg / 2, and gold spokes within 0.08 of a sector
                    // edge. Beyond that, mid petals fill to 0.6, and the outer petals carry a
                    // white stripe down each sector's middle.
                    if (rr > 0.9f) { c = gold; glow = false; }
                    else if (rr < 0.16f) { c = C("ffe680"); }
                    else if (rr < 0.3f) { c = C(pet[(seg / 2) % pet.Length]); }
                    else if (Mathf.Abs(frac - 0.5f) > 0.42f) { c = gold; glow = false; }
                    else if (rr < 0.6f) { c = C(pet[(seg + 1) % pet.Length]); }
                    else { c = Mathf.Abs(frac - 0.5f) < 0.16f ? C("ffffff") : C(pet[(seg + 3) % pet.Length]); }
                    // Gold leading is 0.3 deep against 0.1 for glass, so the tracery sticks out
                    // past the panes.
                    P(a * px, yc + b * px - px / 2f + 0.03f, px - 0.05f, px - 0.05f, wallT + (glow ? 0.1f : 0.3f), c, glow);
                }
            }
        }

        // banco de madeira e branco; vira um assento
        void Bench(float x, float z, float yaw, Color wood)
        {
            // Yaw within 30 degrees of 0 or 180 gives |sin| < 0.5, so the bench's length runs
            // along X. Otherwise it runs along Z.
            bool acrossX = Mathf.Abs(Mathf.Sin(yaw * Mathf.Deg2Rad)) < 0.5f;
            Vector2 axis = new Vector2(Mathf.Sin(yaw * Mathf.Deg2Rad), Mathf.Cos(yaw * Mathf.Deg2Rad));
            const float L = 2.2f;
            var white = C("ece6d8");
            if (acrossX)
            {
                SB(x - L / 2 + 0.2f, 0, z, 0.3f, 0.45f, 0.6f, white, false, false);
                SB(x + L / 2 - 0.2f, 0, z, 0.3f, 0.45f, 0.6f, white, false, false);
                SB(x, 0.45f, z, L, 0.12f, 0.62f, wood, false, false);
                // The backrest shifts 0.28 against the facing axis, to the rear edge of the seat.
                SB(x, 0.57f, z - axis.y * 0.28f, L, 0.6f, 0.1f, wood, false, false);
            }
            else
            {
                SB(x, 0, z - L / 2 + 0.2f, 0.6f, 0.45f, 0.3f, white, false, false);
                SB(x, 0, z + L / 2 - 0.2f, 0.6f, 0.45f, 0.3f, white, false, false);
                SB(x, 0.45f, z, 0.62f, 0.12f, L, wood, false, false);
                SB(x - axis.x * 0.28f, 0.57f, z, 0.1f, 0.6f, L, wood, false, false);
            }
            // Registers a seat nudged 0.05 along the facing axis, at SkyY plus 0.12.
            seats.Add(new Seat { pos = new Vector3(x + axis.x * 0.05f, SkyY + 0.12f, z + axis.y * 0.05f), yaw = yaw, label = "Sentar no banco" });
        }

        // fonte de mármore com bacia, coluna e água luminosa
        void GardenFountain(float x, float z, float r)
        {
            var white = C("ffffff");
            var cream = C("e2dacb");
            var gold = C("d9b75a");
            // At least 12 rim blocks, or r * 5 rounded. For example, r = 4 gives 20 rim blocks.
            int seg = Mathf.Max(12, Mathf.RoundToInt(r * 5));
            for (int i = 0; i < seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2f;
                // The rim blocks are the only colliding parts besides the central column.
                SB(x + Mathf.Cos(a) * r, 0f, z + Mathf.Sin(a) * r, 1f, 0.75f, 1f, white, true, false);
            }
            SB(x, 0f, z, r * 1.75f, 0.35f, r * 1.75f, cream, false, false);
            // A glowing disc just above the cream basin acts as the water surface. The upper basin
            // and the top knob repeat the same idea.
            SB(x, 0.35f, z, r * 1.7f, 0.12f, r * 1.7f, C("74b664"), false, true);
            SB(x, 0f, z, 1.2f, 2.4f, 1.2f, white, true, false);
            SB(x, 2.4f, z, 3.0f, 0.3f, 3.0f, cream, false, false);
            SB(x, 2.7f, z, 2.6f, 0.1f, 2.6f, C("74b664"), false, true);
            SB(x, 2.7f, z, 0.6f, 1.4f, 0.6f, white, false, false);
            SB(x, 4.1f, z, 1.2f, 0.2f, 1.2f, gold, false, false);
            SB(x, 4.3f, z, 0.4f, 0.4f, 0.4f, C("74b664"), false, true);
            // Records the fountain top in cathFountains and adds a night light at mid-height.
            cathFountains.Add(new Vector3(x, SkyY + 4.4f, z));
            AddNightLight(new Vector3(x, SkyY + 2f, z), C("74b664"), 10f, 1f);
        }
    }
}
