using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Picks one music track from a priority chain where the first matching condition wins,
        /// then hands it to Sfx.PlayMusic. A nearby boss beats every other case, and the sky checks
        /// come before the sea and zone checks, so flying over deep water still plays the sky
        /// track.
        /// </summary>
        public void RefreshMusic()
        {
            if (!running || player == null) return;
            var pp = player.transform.position;
            Music want;
            // With a boss near, the Ruins zone outside a dungeon gets the dungeon track rather
            // than the boss track. Inside a dungeon a boss gets the boss track.
            if (BossNear(pp)) want = (!inDungeon && curZone == Zone.Ruins) ? Music.Dungeon : Music.Boss;
            else if (inDungeon) want = Music.Dungeon;
            else if (curTavern != null && curTavern.tavern) want = Music.Tavern;
            else if (inSky && (pp - ColoCenter).sqrMagnitude < 38f * 38f) want = Music.Arena;
            else if (inSky || curZone == Zone.City || curZone == Zone.Sky) want = Music.Sky;
            else if (onBoat || curZone == Zone.Ocean || gen.IsDeep(pp.x, pp.z)) want = Music.Sea;
            else if (curZone == Zone.Ice) want = Music.Ice;
            else if (curZone == Zone.Ruins) want = Music.Ruins;
            else if (curZone == Zone.Desert) want = Music.Desert;
            else if (curZone == Zone.Forest) want = Music.Forest;
            else if (curZone == Zone.Swamp) want = Music.Swamp;
            else want = Music.World;
            Sfx.PlayMusic(want);
        }
        /// <summary>
        /// Returns true at once while a boss fight is engaged. Otherwise it scans fighters for a
        /// living boss within 20 units vertically and 34 units horizontally. For example, a boss 30
        /// units away on the flat and 5 units higher counts (900 &lt; 1156), but the same boss 25
        /// units higher is skipped.
        /// </summary>
        bool BossNear(Vector3 pp)
        {
            if (bossEngaged) return true;
            foreach (var f in fighters)
            {
                // Null entries are skipped, so destroyed fighters still in the list do not break
                // the scan.
                if (f == null || !f.isBoss || !f.IsAlive) continue;
                if (Mathf.Abs(f.transform.position.y - pp.y) > 20f) continue;
                if (Combat.Flat(f.transform.position - pp).sqrMagnitude < 34f * 34f) return true;
            }
            return false;
        }

        /// <summary>
        /// Handles every fighter death in a fixed order: the colosseum hook, then the player's own
        /// death, then Valhar soldiers, then sea monsters, and last ordinary monsters, which get
        /// removed and rewarded. Each branch returns, so a victim goes through at most one of them.
        /// </summary>
        internal void OnDied(Fighter victim, Fighter killer)
        {
            if (!running || victim == null) return;

            // This runs before any branch, including the player's death. Its result suppresses
            // tomb, rewards and mourning for deaths inside the arena.
            bool arena = OnColosseumDeath(victim, killer); // arena: sem recompensas/luto

            if (victim == player)
            {
                // LoseDuel runs before tomb is computed, so tomb reads whatever duelWith and
                // duelLost hold after LoseDuel.
                if (duelWith != 0) LoseDuel();
                if (killer != null && killer.remotePlayer) WorldNet.I?.SendKilled(killer.netId);
                bool tomb = duelWith != 0 || duelLost;
                dead = true;
                // Arena deaths respawn faster, after 2.5 s instead of 4 s.
                deadTimer = arena ? 2.5f : 4f;
                dialog = null; chatOpen = false; canBeRevived = false;
                // A tomb is started only for an ordinary death, one that is neither in the arena
                // nor part of a duel.
                if (!arena && !tomb) StartTomb();
                return;
            }
            // The soldier check is skipped inside the arena, and a soldier the hook claims gives
            // no reward.
            if (!arena && OnSoldierDeath(victim, killer)) return; // soldado de Valhar: sem recompensa
            if (arena || !victim.isMonster) return;
            // Sea monsters are handed over entirely to OnSeaBossDied. They are neither scheduled
            // for removal here nor passed to RewardKill.
            if (victim.monsterDef != null && victim.monsterDef.sea) // serpentes marinhas: recompensa + chefe derrotado
            {
                OnSeaBossDied(victim);
                return;
            }
            // The body stays for 1.6 s before the coroutine removes it, whatever happens with the
            // reward checks below.
            StartCoroutine(RemoveLater(victim, 1.6f));
            OnSharedMobDied(victim); // host: matou um monstro da rede (morte contada)
            // A reward is paid only if the local player is alive and within 45 units (3D distance)
            // of the victim. Kills farther away still count through OnSharedMobDied.
            if (player == null || !player.IsAlive) return;
            if ((victim.transform.position - player.transform.position).magnitude > 45f) return;
            RewardKill(victim.monsterDef, victim.level, victim.isBoss, victim.transform.position);
        }

        /// <summary>
        /// Grants everything for one monster kill. Gold, potions, materials, loot, party XP, weapon
        /// XP and quest progress are applied first, then the flat bonus tied to the kill type, and
        /// the player's XP last, with a single save at the end.
        /// </summary>
        void RewardKill(MonsterDef d, int level, bool isBoss, Vector3 pos)
        {
            if (d == null) return;
            int xp = MonsterDefs.Xp(d, level);
            int gap = Save.level - level;
            // The penalty uses integer division on the gap between the player's level and the
            // monster's level. A level-10 player killing a level-4 monster (gap 6) gets a quarter,
            // so 30 XP becomes 7. A level-6 monster (gap 4) halves it to 15.
            if (gap >= 6) xp /= 4; else if (gap >= 4) xp /= 2; // monstro muito fraco = XP menor
            int g = MonsterDefs.Gold(d, level, rng);
            Save.gold += g;
            Save.kills++;
            Fx.Text("+" + xp + " XP", pos + Vector3.up * 2.2f, new Color(0.78f, 0.62f, 1f), 0.55f, 1.1f);
            Fx.Text("+" + g + " ouro", pos + Vector3.up * 1.75f, Gui.Accent, 0.5f, 1.1f);
            // Bosses drop 5 potions and elites drop 2, both without fail. Other monsters drop 1
            // potion with a 7% chance. Because of short-circuiting, rng is drawn only for
            // non-boss, non-elite monsters, which changes the random sequence after those kills.
            if (d.boss || d.elite || rng.NextDouble() < 0.07)
            {
                int p = d.boss ? 5 : (d.elite ? 2 : 1);
                Save.potions += p;
                Fx.Text("+" + p + " poção", pos + Vector3.up * 1.35f, new Color(0.4f, 1f, 0.5f), 0.5f, 1.2f);
            }
            DropMaterial(d, pos);                          // materiais de craft
            DropLoot(d, level, isBoss, pos, inDungeon);    // itens de equipamento
            // The party share and the weapon mastery share below both use the XP value after the
            // level-gap penalty.
            SharePartyXp(xp, pos);                         // grupo recebe uma fração do XP

            // Maestria da arma: ganha XP matando com ela.
            GainWeaponXp(Mathf.RoundToInt(xp * 0.6f));

            // missão ativa do Mestre Raiko
            var qs = Quests.List;
            // Progress counts only while a quest is accepted (state 1), the quest index is in
            // range and the monster id matches the quest target.
            if (Save.questState == 1 && Save.quest < qs.Length && qs[Save.quest].target == d.id)
            {
                var q = qs[Save.quest];
                // Progress is clamped to the required count. Reaching it sets state 2, which
                // OpenQuestDialog treats as ready to turn in.
                Save.questProgress = Mathf.Min(q.count, Save.questProgress + 1);
                if (Save.questProgress >= q.count)
                {
                    Save.questState = 2;
                    Fx.Banner("MISSÃO CONCLUÍDA", "volte ao Mestre Raiko na cidade", Gui.Accent, 2.8f);
                    Sfx.Play(Snd.Victory, 0.7f, 1.2f);
                }
                else Fx.Text($"{q.title}  {Save.questProgress}/{q.count}", pos + Vector3.up * 3.5f, Gui.Accent, 0.85f, 1.4f);
            }

            // Chapéu dourado de Raijorn: drop raro do boss.
            if (d.boss) TryDropBossHat(d, level, pos);
            // This is attempted for every kill, not only boss kills. Any filtering happens inside
            // the call.
            TryDropKoeraiSet(d, level, pos);

            // The branches are exclusive and checked in order. The named boss bonus (+500 gold,
            // boss kill count) excludes giant and raid bosses, so a boss that is also a giant
            // falls through to the giant branch. A def flagged both elite and giant gets only the
            // elite branch.
            if (d.boss && !d.giant && !d.raid)
            {
                Save.bossKills++;
                Fx.Banner("RAIJORN FOI DERROTADO!", "conjunto do Dragão do Trovão  •  +1 ponto de habilidade", Gui.Accent, 4f);
                Fx.Flash(Color.white, 0.8f); Fx.SlowMo(2f); Sfx.Play(Snd.Victory, 1f, 0.9f);
                Save.gold += 500;
            }
            else if (d.dungeonElite) Save.gold += 8;
            else if (d.elite) { Toast($"{d.name} derrotado!", "monstro épico  •  loot raro garantido", VoxelFactory.Hex("ffd34d")); Fx.Ring(pos, 0.5f, VoxelFactory.Hex("ffd34d"), 40, 7f, 0.25f, 0.25f, 0.6f); Sfx.Play(Snd.Victory, 0.7f, 1.2f); Save.gold += 60; }
            else if (d.giant)
            {
                Save.giantKills++;
                Fx.Banner(d.name.ToUpperInvariant() + " CAIU!", "equipamento épico garantido", Gui.Accent, 3.5f);
                Fx.Flash(Color.white, 0.5f); Fx.SlowMo(1.2f); Sfx.Play(Snd.Victory, 1f, 1f);
                Save.gold += 200;
            }
            // XP is applied last, after all gold and items, and the save then stores the whole
            // result in one write.
            GainXp(xp);
            WorldSave.Save();
        }

        /// <summary>
        /// Removes a dead fighter after a delay. The null check after the wait covers a fighter
        /// already destroyed elsewhere in the meantime, using Unity's destroyed-object equality.
        /// </summary>
        System.Collections.IEnumerator RemoveLater(Fighter f, float t)
        {
            yield return new WaitForSeconds(t);
            if (f == null) yield break;
            fighters.Remove(f);
            // Clears the boss reference so nothing keeps pointing at the destroyed object.
            if (f == boss) boss = null;
            Destroy(f.gameObject);
        }

        /// <summary>
        /// Chooses the closest interactable within its own radius. Closeness is measured on the
        /// horizontal plane, and anything more than 6 units above or below is ignored. A null
        /// available delegate means the entry is always usable. For example, an NPC 2 units away
        /// (radius 3.2) beats a chest 1 unit away that is already opened and so unavailable.
        /// </summary>
        void UpdateInteract(Vector3 p)
        {
            nearest = null;
            float best = float.MaxValue;
            foreach (var it in interactables)
            {
                if (it.available != null && !it.available()) continue;
                if (Mathf.Abs(it.pos.y - p.y) > 6f) continue;
                float d = Combat.Flat(it.pos - p).magnitude;
                if (d < it.radius && d < best) { best = d; nearest = it; }
            }
        }

        static Color C(string h) => VoxelFactory.Hex(h);

        /// <summary>
        /// Creates an NPC under root, with a model that faces the world origin on the horizontal
        /// plane and a spinning marker above its head. It registers a talk interactable at the
        /// NPC's spawn position.
        /// </summary>
        Npc MakeNpc(string name, string role, Vector3 pos, CharacterLook look, System.Action onTalk)
        {
            var obj = new GameObject("NPC_" + name);
            obj.transform.SetParent(root, false);
            obj.transform.position = pos;
            var npc = obj.AddComponent<Npc>();
            npc.npcName = name; npc.role = role;
            npc.model = VoxelFactory.BuildCharacter(obj.transform, look, Gui.Accent);
            // An NPC placed within 0.1 units of the origin has no usable direction to it, so it
            // falls back to facing Vector3.back instead of calling LookRotation on a zero vector.
            npc.model.root.rotation = Quaternion.LookRotation((Combat.Flat(-pos).sqrMagnitude > 0.01f) ? Combat.Flat(-pos).normalized : Vector3.back);
            // marca de "fale comigo"
            var mark = VoxelFactory.Cube(obj.transform, new Vector3(0, 2.6f, 0), new Vector3(0.22f, 0.22f, 0.22f), Gui.Accent, true);
            var sp = mark.AddComponent<Spinner>(); sp.speed = new Vector3(0, 180f, 0); sp.bobAmount = 0.12f; sp.bobSpeed = 3f;
            // The interactable position is fixed here. Moving the NPC object later does not move
            // where the talk prompt appears.
            interactables.Add(new Interactable { pos = pos, prompt = "Falar com " + name + " (" + role + ")", radius = 3.2f,
                use = () => { StopEmote(); onTalk(); } });
            npcs.Add(npc);
            return npc;
        }

        // ---------------- Construção do mundo ----------------
        void BuildShrines()
        {
            // Builds one crystal, one beam and one interactable per shrine. shrineCrystals and
            // shrineBeams are filled in the same order, so UseShrine can index all three lists
            // with the shrine index.
            for (int i = 0; i < gen.shrines.Length; i++)
            {
                // The lambda needs its own copy of i, because a for-loop variable is shared across
                // iterations and every closure would otherwise see the final value.
                int idx = i;
                Vector3 s = gen.shrines[i];
                // Saved shrine flags are stored at gen.ShrineBase + i, not at i.
                bool on = Save.shrines[gen.ShrineBase + i];
                var crystal = VoxelFactory.Cube(root, s + new Vector3(0, 1.8f, 0),
                    new Vector3(0.9f, 2.8f, 0.9f), on ? Gui.Electric : C(""), on);
                crystal.transform.rotation = Quaternion.Euler(0, 45, 0);
                crystal.AddComponent<Spinner>().speed = new Vector3(0, 30f, 0);
                shrineCrystals.Add(crystal.GetComponent<Renderer>());
                shrineBeams.Add(ShrineBeam.Create(root, s + new Vector3(0, 6f, 0), on));
                interactables.Add(new Interactable { pos = s, radius = 4f, prompt = "Usar o Santuário (" + Zones.Name(gen.shrineZones[i]) + ")",
                    use = () => UseShrine(idx) });
            }
        }

        // Baús criados sob demanda (streaming como os santuários) para não
        // pré-construir centenas de objetos voxel.
        void BuildChests()
        {
            // Allocates the per-chest arrays sized to the current chest list. Chest objects
            // themselves are created later, on demand, by StreamChests.
            builtChests.Clear();
            chestLids = new Transform[gen.chests.Count];
            chestObjs = new GameObject[gen.chests.Count];
            chestInter = new Interactable[gen.chests.Count];
        }

        // Cria/descarta os baús perto do jogador (loot descobríveis no mundo).
        void StreamChests(Vector3 pp)
        {
            if (gen == null) return;
            // A change in the chest count sends the arrays back through BuildChests, so indexing
            // by chest id stays in bounds.
            if (chestObjs.Length != gen.chests.Count) BuildChests();
            gen.ChestsNear(pp, 160f, chestNear);
            foreach (int i in chestNear)
                if (!builtChests.Contains(i) && Combat.Flat(gen.chests[i] - pp).magnitude < 160f) BuildChest(i);
            // Chests to drop are collected first and removed afterwards, since removing from
            // builtChests inside its own foreach would modify the collection being enumerated.
            chestDrop.Clear();
            foreach (int i in builtChests)
                if (Combat.Flat(gen.chests[i] - pp).magnitude > 230f) chestDrop.Add(i);
            foreach (int i in chestDrop)
            {
                if (chestObjs[i] != null) Destroy(chestObjs[i]);
                chestObjs[i] = null; chestLids[i] = null;
                // Removing the interactable keeps the prompt from pointing at a destroyed chest.
                if (chestInter[i] != null) interactables.Remove(chestInter[i]);
                chestInter[i] = null;
                builtChests.Remove(i);
            }
        }

        void BuildChest(int i)
        {
            Vector3 p = gen.chests[i];
            // Writing the ground-snapped height back into gen.chests makes later distance checks
            // and the OpenChest effects use the same position.
            p.y = gen.Ground(p.x, p.z); gen.chests[i] = p; // assenta no terreno atual
            var rootGO = new GameObject("Chest"); rootGO.transform.SetParent(root, false); rootGO.transform.position = p;
            VoxelFactory.Cube(rootGO.transform, new Vector3(0, 0.3f, 0), new Vector3(1f, 0.6f, 0.7f), C(""), false);
            VoxelFactory.Cube(rootGO.transform, new Vector3(0, 0.3f, 0), new Vector3(1.04f, 0.12f, 0.74f), C(""), false);
            // The lid pivot sits on the back edge, and the lid parts are offset forward by 0.35,
            // so rotating the pivot about x swings the lid open like a hinge.
            var lidPiv = VoxelFactory.Pivot(rootGO.transform, new Vector3(0, 0.6f, -0.35f), "Lid");
            VoxelFactory.Cube(lidPiv, new Vector3(0, 0.12f, 0.35f), new Vector3(1.02f, 0.25f, 0.72f), C(""), false);
            VoxelFactory.Cube(lidPiv, new Vector3(0, 0.12f, 0.72f), new Vector3(0.18f, 0.2f, 0.06f), C(""), true);
            // Chests already opened in the save are rebuilt with the lid open.
            if (Save.chests.Contains(gen.ChestBase + i)) lidPiv.localRotation = Quaternion.Euler(-110f, 0, 0);
            chestLids[i] = lidPiv;
            chestObjs[i] = rootGO;
            // The available delegate hides the prompt once the chest's save id is recorded, and
            // OpenChest also guards against opening it twice.
            var it = new Interactable { pos = p, prompt = "Abrir baú", radius = 2.6f, use = () => OpenChest(i),
                available = () => !Save.chests.Contains(gen.ChestBase + i) };
            interactables.Add(it);
            chestInter[i] = it;
            builtChests.Add(i);
        }


        // ---------------- NPCs ----------------
        void OpenQuestDialog()
        {
            var qs = Quests.List;
            var d = new Dialog { title = "Mestre Raiko", color = Gui.Accent };
            // Quest states are 0 (offered), 1 (in progress), 2 (ready to turn in) and 3 (all
            // quests done). An index past the quest list is also treated as finished.
            if (Save.questState == 3 || Save.quest >= qs.Length)
            {
                d.text = "Você derrotou Raijorn e trouxe a paz a Drazyg. Continue treinando: os monstros sempre voltam!";
                d.Add("Até mais", Close);
            }
            else
            {
                var q = qs[Save.quest];
                switch (Save.questState)
                {
                    case 0:
                        d.text = $"<b>{q.title}</b>\n{q.intro}\n\nRecompensa: {q.xp} XP e {q.gold} de ouro.";
                        d.Add("Aceitar missão", () => { Save.questState = 1; Save.questProgress = 0; WorldSave.Save(); Sfx.Play(Snd.Gong, 0.6f, 1.2f); Close(); });
                        d.Add("Agora não", Close);
                        break;
                    case 1:
                        d.text = $"<b>{q.title}</b>  ({Save.questProgress}/{q.count})\n{q.intro}";
                        d.Add("Pode deixar!", Close);
                        break;
                    default:
                        d.text = $"<b>{q.title}</b>\n{q.done}";
                        // Turning in advances to the next quest. If it was the last quest the
                        // state becomes 3, otherwise 0. The dialog then reopens to show the new
                        // state.
                        d.Add($"Receber recompensa ({q.xp} XP, {q.gold} ouro)", () =>
                        {
                            Save.gold += q.gold; Save.quest++; Save.questProgress = 0;
                            Save.questState = Save.quest >= qs.Length ? 3 : 0;
                            Fx.Text("+" + q.gold + " ouro", player.transform.position + Vector3.up * 2.2f, Gui.Accent, 1f, 1.3f);
                            GainXp(q.xp); WorldSave.Save(); OpenQuestDialog();
                        });
                        break;
                }
            }
            dialog = d;
        }

        void ChangeWeapon(int w)
        {
            // Choosing the weapon already equipped does nothing and saves nothing.
            if (w == Save.weapon || player == null) return;
            SwitchToWeapon(w);
            WorldSave.Save();
        }

        // (Re)monta o modelo do jogador com a aparência atual.
        public void OnLookChanged()
        {
            if (player == null) return;
            // Rebuilding the model discards the old one, so equipment is re-applied onto the new
            // model.
            player.RebuildModel(Save.look);
            RefreshEquipment();
        }

        void OpenSageDialog()
        {
            var d = new Dialog { title = "Sábio Oru", color = VoxelFactory.Hex("b46bff") };
            d.text = $"Cada nível te dá um ponto de passiva (chefes dão mais um). Gaste com sabedoria... ou venha aqui e eu redistribuo tudo de graça.\nPontos livres: {Save.PointsFree}";
            d.Add("Abrir árvore (K)", () => { Close(); showTree = true; });
            // Resets every rank and passive, then recomputes stats and equipment from the empty
            // build. Reopening the dialog refreshes the shown count of free points.
            d.Add("Redistribuir pontos", () =>
            {
                for (int i = 0; i < Save.ranks.Length; i++) Save.ranks[i] = 0;
                Save.passives.Clear();
                ApplyStats(false);
                RefreshEquipment();
                WorldSave.Save();
                Sfx.Play(Snd.Blink, 0.7f, 0.8f, 0.06f);
                OpenSageDialog();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenShopDialog()
        {
            var d = new Dialog { title = "Mercador Pip", color = VoxelFactory.Hex("5cff9a") };
            d.text = $"Poção de vida: recupera 45% da vida (tecla H). 25 de ouro cada!\nVocê tem {Save.gold} de ouro e {Save.potions} poções.";
            d.Add("Comprar 1 poção (25)", () => Buy(1, 25));
            d.Add("Comprar 5 poções (110)", () => Buy(5, 110));
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// When the player lacks the gold, it plays a beep and changes nothing. A purchase reopens
        /// the shop so the gold and potion counts refresh. The 5-pack costs 110 instead of 125.
        /// </summary>
        void Buy(int n, int price)
        {
            if (Save.gold < price) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
            Save.gold -= price; Save.potions += n; Sfx.Play(Snd.Click, 0.8f, 1.3f);
            WorldSave.Save(); OpenShopDialog();
        }

        void OpenPortalDialog()
        {
            var d = new Dialog { title = "Portal do Modo Arena", color = Gui.Electric };
            d.text = "O portal leva ao Modo Arena: duelos PvP 1x1 e 2x2 contra amigos ou bots.\nSeu progresso no mundo fica salvo.";
            // The dialog is cleared before Exit so it does not remain set while leaving the world.
            d.Add("Entrar na arena", () => { dialog = null; Exit(true); });
            d.Add("Ficar no mundo", Close);
            dialog = d;
        }

        // ---------------- Santuários (fast travel + respawn + cura total) ----------------
        void UseShrine(int i)
        {
            // The first use of a shrine only discovers it: it sets the flag and the respawn point,
            // heals fully and grants 50 + 40 × the zone's minimum level (170 XP for a minimum of
            // 3), then returns without opening the menu. Later uses open the rest and travel
            // dialog.
            Zone z = gen.shrineZones[i];
            int gi = gen.ShrineBase + i;
            if (!Save.shrines[gi])
            {
                Save.shrines[gi] = true;
                Save.lastShrine = gi;
                shrineCrystals[i].sharedMaterial = VoxelFactory.Unlit(Gui.Electric);
                // The bounds and null check on shrineBeams lets discovery go ahead even if that
                // beam is missing.
                if (i < shrineBeams.Count && shrineBeams[i] != null) shrineBeams[i].SetOn(true, true);
                var sp = gen.shrines[i];
                Fx.Pillar(sp, Gui.Electric, 14f, 1.6f, 1f);
                Fx.Ring(sp, 0.5f, Gui.Electric, 40, 8f, 0.3f, 0.25f, 0.8f);
                Sfx.Play(Snd.UltCharge, 0.8f, 1.2f);
                Fx.Banner("SANTUÁRIO DESCOBERTO", Zones.Name(z) + "  -  ponto de renascimento e viagem rápida", Gui.Electric, 3f);
                if (player != null) player.hp = player.maxHp;
                GainXp(50 + 40 * Zones.Min(z));
                WorldSave.Save();
                return;
            }
            var d = new Dialog { title = "Santuário  -  " + Zones.Name(z), color = Gui.Electric };
            d.text = "A energia do santuário restaura sua vida e salva este ponto: você renasce aqui se cair, e o Cristal Memento (B) traz você de volta.\nViagem rápida para outros santuários descobertos:";
            d.Add("Descansar", () =>
            {
                Save.lastShrine = gi;
                if (player != null) player.hp = player.maxHp;
                Fx.Burst(player.transform.position + Vector3.up, Gui.Electric, 20, 5f, 0.1f, 0.6f, -2f, 0.6f);
                Sfx.Play(Snd.Blink, 0.7f, 1.2f, 0.06f);
                WorldSave.Save(); Close();
            });
            // Realm 0 offers travel to the city and Drazyg. Other realms offer only Valhar Port.
            if (gen.realm == 0)
            {
                d.Add("Viajar: Cidade (Cristal da Fonte)", () => { Save.lastShrine = gi; GoSky(true); });
                d.Add("Viajar: Drazyg", () => TravelTo(WorldGen.TreeDoor));
            }
            else
            {
                d.Add("Viajar: Porto de Valhar", () => TravelTo(new Vector3(WorldGen.ValharPort.x + 12f, 0f, WorldGen.ValharPort.y)));
            }
            // outros santuários do seu reino (fast travel)
            for (int j = 0; j < gen.shrines.Length; j++)
            {
                // Skips the current shrine and any shrine not yet discovered, so only known
                // destinations are listed.
                if (j == i || !Save.shrines[gen.ShrineBase + j]) continue;
                int target = j;
                d.Add("Viajar: " + Zones.Name(gen.shrineZones[j]), () =>
                {
                    Save.lastShrine = gen.ShrineBase + target;
                    // Travelling also moves the respawn point to the destination shrine. The −3.5
                    // z offset aims beside the shrine before TravelTo passes it through SafeSpot.
                    TravelTo(gen.shrines[target] + new Vector3(0, 0, -3.5f));
                });
            }
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Closes the dialog, then in order plays the departure effect at the old position,
        /// teleports, snaps the camera, plays the arrival effect and saves. The save stores the new
        /// position along with any lastShrine change made by the caller.
        /// </summary>
        void TravelTo(Vector3 p)
        {
            dialog = null;
            if (player == null) return;
            var dest = SafeSpot(p);
            WarpOut(player.transform.position, Gui.Electric);
            player.Teleport(dest);
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            WarpIn(dest, Gui.Electric);
            Sfx.Play(Snd.Blink, 1f, 0.9f, 0.06f);
            WorldSave.Save();
        }

        // Estalo de dissolução na origem + rastro fantasma do corpo.
        void WarpOut(Vector3 p, Color c)
        {
            Fx.Warp(p, c, false);
            if (player != null && player.model != null) Fx.Afterimage(player.model, c, 0.35f, 0.8f, 0.7f);
        }

        // Pulso de reconstrução no destino + o corpo "rebobina" para tamanho normal.
        void WarpIn(Vector3 p, Color c)
        {
            Fx.Warp(p, c, true);
            if (player == null || player.model == null) return;
            // Reuses an existing WarpPop component on the model root instead of adding a new one
            // on every warp.
            var pop = player.model.root.GetComponent<WarpPop>();
            if (pop == null) pop = player.model.root.gameObject.AddComponent<WarpPop>();
            pop.Restart(0.5f);
        }

        // ---------------- Loot ----------------
        void OpenChest(int i)
        {
            // Guards against opening the same chest twice. The save id is recorded before any
            // reward so the chest can be claimed only once.
            if (Save.chests.Contains(gen.ChestBase + i)) return;
            Save.chests.Add(gen.ChestBase + i);
            if (i < chestLids.Length && chestLids[i] != null) chestLids[i].localRotation = Quaternion.Euler(-110f, 0, 0);
            Zone z = gen.chestZones[i];
            // rng.Next(5, 30) returns 5–29, since the upper bound is exclusive. A zone with
            // minimum level 0 or 1 pays 15 + 5..29 = 20..44 gold, and a zone with minimum 4 pays
            // 65..89.
            int g = 15 * Mathf.Max(1, Zones.Min(z)) + rng.Next(5, 30);
            Save.gold += g;
            var pos = gen.chests[i] + Vector3.up;
            Fx.Burst(pos, Gui.Accent, 24, 6f, 0.12f, 0.8f, 10f, 1.2f);
            Fx.Text("+" + g + " ouro", pos + Vector3.up, Gui.Accent, 0.6f, 1.2f);
            if (rng.NextDouble() < 0.6) { Save.potions++; Fx.Text("+1 poção", pos + Vector3.up * 1.4f, new Color(0.4f, 1f, 0.5f), 0.55f, 1.2f); }
            GainXp(20 + 10 * Zones.Min(z));
            Sfx.Play(Snd.Victory, 0.6f, 1.3f);
            WorldSave.Save();
        }

        void Close() => dialog = null;

        // ---------------- Montaria ----------------
        void StartMountCast()
        {
            // The N key toggles the summon. Pressing it while casting cancels, pressing it while
            // mounted dismounts at once, and otherwise it starts a cast after checks for the
            // flying sword, CanMount and standing still.
            if (player == null) return;
            if (mountCastT >= 0f) { CancelMountCast("Invocação cancelada"); return; }
            if (mySword != null)
            {
                Fx.Text("Desative a Espada Voadora (-) primeiro", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                return;
            }
            if (player.mounted || myMount != null) { Dismount(); return; } // já montado: desmonta na hora
            if (!CanMount(out var why))
            {
                // When no mount is equipped, this message replaces whatever reason CanMount gave.
                if (Save.mount < 0) why = "Equipe uma montaria em Coleções primeiro";
                Fx.Text(why, player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                return;
            }
            if (player.Busy || Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f)
            {
                Fx.Text("Fique parado para invocar a montaria", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                return;
            }
            // mountCastT ≥ 0 marks a cast in progress and −1 marks idle. The HP recorded here lets
            // UpdateMountCast detect incoming damage.
            mountCastT = 0f;
            mountCastHp = player.hp;
            Sfx.Play(Snd.UltCharge, 0.5f, 1.4f);
        }

        void CancelMountCast(string msg)
        {
            // Does nothing unless a cast is in progress. A null msg suppresses the floating text,
            // but the beep still plays.
            if (mountCastT < 0f) return;
            mountCastT = -1f;
            if (player != null && msg != null) Fx.Text(msg, player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.6f), 0.8f, 1.1f);
            Sfx.Play(Snd.Beep, 0.4f, 0.8f);
        }

        void UpdateMountCast(float dt)
        {
            if (player == null) return;
            // Key polling lives here, so StartMountCast runs only while this update is being
            // called and input is not locked by menus or chat.
            if (!InputLocked && !chatOpen && InputUtil.KeyDown(KeyCode.N)) StartMountCast();
            if (mountCastT < 0f) return;
            // Cancela: morreu, abriu menu, se moveu, tomou dano ou já montou.
            if (!player.IsAlive || dead || onBoat || Riding) { mountCastT = -1f; return; }
            if (Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f || player.Busy)
            { CancelMountCast("Invocação cancelada (você se moveu)"); return; }
            // Allows 0.5 HP of slack. Starting at 100, dropping to 99.6 keeps casting, while 99.4
            // interrupts.
            if (player.hp < mountCastHp - 0.5f) { CancelMountCast("Invocação interrompida!"); return; }

            mountCastT += dt;
            mountCastFx -= dt;
            // Emits one particle every 0.06 s on a 0.9-unit circle around the player, at an angle
            // of 8 radians per second of cast time, tinted with the equipped mount's detail
            // colour.
            if (mountCastFx <= 0f && Save.mount >= 0)
            {
                mountCastFx = 0.06f;
                Color c = Companions.Mount(Save.mount).detail;
                Vector3 pp = player.transform.position;
                float ang = mountCastT * 8f;
                using (NetSync.Local()) // partículas da invocação ficam só nesta instância
                {
                    Fx.Mote(pp + new Vector3(Mathf.Cos(ang) * 0.9f, 0.1f, Mathf.Sin(ang) * 0.9f), Vector3.up * 1.4f, c, new Color(c.r, c.g, c.b, 0f), 0.1f, 0.5f, 0f);
                }
            }
            // Once the cast reaches MountCast seconds, the state returns to idle before
            // ToggleMount runs.
            if (mountCastT >= MountCast) { mountCastT = -1f; ToggleMount(); }
        }
    }
}
