/*
 * Runs the dungeon and raid instances that are built under the world at DungeonY. Outside an
 * instance, UpdateDungeon keeps one door per entrance of the current realm in the shared
 * interactables list. Entering calls OpenInstance to reset per-run state, builds the hall, calls
 * ArriveInstance to move the player in, then spawns the guards. While inside, pruning dead guards
 * lets the boss wake, and the boss's death calls ClearDungeon, which places a chest. LeaveDungeon
 * destroys everything registered in dungeonMonsters, dungeonBoss, dungeonInteract and dungeonRoot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Masmorras: a entrada leva a um salão sob o mundo (DungeonY); três grupos com
        // elites guardam o chefe da masmorra da zona, e o baú sai quando ele cai.
        // ------------------------------------------------------------------

        const float DungeonHalf = 30f;
        /// <summary>
        /// Door interactables built for the realm in dungeonDoorsFor, kept apart so they can be
        /// pulled out of interactables when the realm changes.
        /// </summary>
        readonly List<Interactable> dungeonDoors = new List<Interactable>();
        /// <summary>
        /// -1 matches no realm, so the first call always builds the doors.
        /// </summary>
        int dungeonDoorsFor = -1;

        void UpdateDungeon()
        {
            if (!inDungeon) { PlaceDungeonDoors(); return; }
            // Pruning null or dead guards is what lets Count reach zero and wake the boss.
            dungeonMonsters.RemoveAll(f => f == null || !f.IsAlive);
            // Raids drive their own waves through UpdateRaid, so the boss spawns on an empty guard
            // list only in dungeons.
            if (inRaid) UpdateRaid();
            else if (dungeonBoss == null && !dungeonCleared && dungeonMonsters.Count == 0) SpawnDungeonBoss();
            // This check runs for raids too; dungeonCleared makes ClearDungeon run once.
            if (dungeonBoss != null && !dungeonBoss.IsAlive && !dungeonCleared) ClearDungeon();
        }

        void PlaceDungeonDoors()
        {
            if (gen == null || inSky) return;
            // Doors are rebuilt when the realm changed or when the first door is no longer in
            // interactables.
            if (dungeonDoorsFor != gen.realm || (dungeonDoors.Count > 0 && !interactables.Contains(dungeonDoors[0])))
            {
                foreach (var it in dungeonDoors) interactables.Remove(it);
                dungeonDoors.Clear();
                dungeonDoorsFor = gen.realm;
                for (int i = 0; i < gen.dungeonEntrances.Count; i++)
                {
                    // The copy gives each closure its own index; the shared loop variable i would
                    // read Count by the time a door is used.
                    int idx = i;
                    // Entrance i pairs with dungeonZones[i], so both lists must share order and
                    // length.
                    var it = new Interactable { pos = gen.dungeonEntrances[i], radius = 4f, prompt = "Entrar na masmorra  -  " + Zones.Name(gen.dungeonZones[i]), use = () => EnterDungeon(idx) };
                    dungeonDoors.Add(it);
                    interactables.Add(it);
                }
                if (gen.hasRaid)
                {
                    // Stored in dungeonDoors so the raid door is removed along with the others.
                    var rp = new Interactable { pos = gen.raidEntrance, radius = 5f, prompt = "Entrar na raid  -  Cripta de Morthak", use = EnterRaid };
                    dungeonDoors.Add(rp); interactables.Add(rp);
                }
            }
        }

        void EnterDungeon(int i)
        {
            if (player == null || inDungeon) return;
            dungeonIndex = i;
            Vector3 e = gen.dungeonEntrances[i];
            // Boss level is the zone's maximum plus two: a zone topping at 20 gives a level 22
            // boss.
            OpenInstance(gen.dungeonZones[i], new Vector3(e.x, DungeonY, e.z), Zones.Max(gen.dungeonZones[i]) + 2);
            // o salão: piso e quatro paredes
            Color floor = Color.Lerp(Zones.Fog[(int)dungeonZone], Color.black, 0.6f), wall = Color.Lerp(floor, Color.black, 0.4f);
            // Floor is 60 by 60 (DungeonHalf times two), one unit thick, with its top at the
            // root's height.
            VoxelFactory.Cube(dungeonRoot, new Vector3(0f, -0.5f, 0f), new Vector3(DungeonHalf * 2f, 1f, DungeonHalf * 2f), floor, false);
            for (int k = 0; k < 4; k++)
            {
                // k 0 and 1 place walls at x = -30 and +30; k 2 and 3 at z = -30 and +30, each
                // centred at half of RockH so it stands on the floor.
                Vector3 o = k < 2 ? new Vector3(k == 0 ? -DungeonHalf : DungeonHalf, RockH / 2f, 0f) : new Vector3(0f, RockH / 2f, k == 2 ? -DungeonHalf : DungeonHalf);
                Vector3 s = k < 2 ? new Vector3(1f, RockH, DungeonHalf * 2f) : new Vector3(DungeonHalf * 2f, RockH, 1f);
                VoxelFactory.Cube(dungeonRoot, o, s, wall, false);
            }
            // The player starts 4 units inside the south wall, at z = -26.
            ArriveInstance(dungeonOrigin + new Vector3(0f, 0.2f, -DungeonHalf + 4f), "Sair da masmorra",
                "MASMORRA  -  " + Zones.Name(dungeonZone).ToUpperInvariant(), "derrote os guardiões para despertar o chefe");
            // três grupos, cada um com um elite
            var pool = MonsterDefs.ForZone(dungeonZone);
            int lv = Zones.Max(dungeonZone);
            for (int g = 0; g < 3; g++)
            {
                // Group centres relative to the origin: (-16, -4), (0, 6) and (16, -4).
                Vector3 c = dungeonOrigin + new Vector3((g - 1) * 16f, 0.15f, -4f + (g == 1 ? 10f : 0f));
                for (int k = 0; k < 4; k++)
                {
                    MonsterDef d = pool[rng.Next(pool.Count)];
                    // The first mob of each group is swapped for the elite variant of its randomly
                    // picked type.
                    if (k == 0) d = MonsterDefs.Get(MonsterDefs.DungeonElite(d.id));
                    // Four mobs on a 2.5 grid: k 0 to 3 land at (0,0), (2.5,0), (0,2.5),
                    // (2.5,2.5).
                    SpawnDungeonMob(d, lv, c + new Vector3(k % 2 * 2.5f, 0f, k / 2 * 2.5f));
                }
            }
        }

        /// <summary>An instance below the world (dungeon or raid): its zone, floor, boss level and root, the surface left behind.</summary>
        void OpenInstance(Zone zone, Vector3 origin, int bossLvl)
        {
            dialog = null;
            dungeonZone = zone;
            // Saved before any teleport, so LeaveDungeon can return the player here.
            dungeonExitReturn = player.transform.position;
            dungeonOrigin = origin;
            dungeonFloorY = origin.y;
            // Resetting these keeps a previous run's cleared or opened-chest state from carrying
            // into this one.
            dungeonCleared = false; dungeonChestOpen = false; dungeonBoss = null; bossAnnounced = false;
            dungeonBossLvl = bossLvl;
            DespawnAllMonsters();
            dungeonRoot = new GameObject("Dungeon").transform;
            dungeonRoot.SetParent(root, false);
            // Hall pieces are placed with offsets from this root, and destroying it removes them
            // all.
            dungeonRoot.position = origin;
        }

        /// <summary>Takes the player down to start, where the way out stands.</summary>
        void ArriveInstance(Vector3 start, string leave, string title, string sub)
        {
            dungeonStart = start;
            var exit = new Interactable { pos = dungeonStart, radius = 2.5f, prompt = leave, use = () => LeaveDungeon(true) };
            // Kept in dungeonInteract so LeaveDungeon removes the exit.
            dungeonInteract.Add(exit); interactables.Add(exit);
            inDungeon = true;
            // The warp effect plays at the surface position before the player moves.
            WarpOut(player.transform.position, Gui.Electric);
            player.Teleport(dungeonStart);
            CameraRig.I?.SnapTo(dungeonStart + Vector3.up, CameraRig.I.followDist);
            // curZone is set to (Zone)255 here and again in LeaveDungeon, on both crossings.
            curZone = (Zone)255;
            Fx.Banner(title, sub, Gui.Accent, 3f);
            RefreshMusic();
        }

        Fighter SpawnDungeonMob(MonsterDef d, int lv, Vector3 p)
        {
            Fighter f = SpawnMonster(d, lv, p, p);
            // Registered in dungeonMonsters so UpdateDungeon counts it and LeaveDungeon destroys
            // it.
            f.Teleport(p);
            dungeonMonsters.Add(f);
            return f;
        }

        void SpawnDungeonBoss()
        {
            int id = MonsterDefs.DungeonBoss(dungeonZone);
            // A zone with no boss id clears at once, so a chest still appears.
            if (id < 0) { ClearDungeon(); return; }
            // The boss stands 8 units inside the north wall, at z = 22.
            WakeBoss(SpawnDungeonMob(MonsterDefs.Get(id), dungeonBossLvl, dungeonOrigin + new Vector3(0f, 0.15f, DungeonHalf - 8f)), "o chefe da masmorra despertou!", true);
        }

        /// <summary>Announces a boss that rose; the chief's fall clears the instance.</summary>
        void WakeBoss(Fighter f, string sub, bool chief)
        {
            // Only the chief leaves the guard list and is tracked as dungeonBoss; its spot is
            // where the chest will appear.
            if (chief) { dungeonBoss = f; dungeonBossRoom = f.transform.position; dungeonMonsters.Remove(f); bossAnnounced = true; }
            Fx.Banner(f.monsterDef.name.ToUpperInvariant(), sub, f.monsterDef.fx, 3f);
            Fx.Shake(0.8f, 0.5f);
            Sfx.Play(Snd.Gong, 1f, 0.7f);
        }

        void ClearDungeon()
        {
            dungeonCleared = true;
            // A zero boss room falls back to the hall origin.
            Vector3 p = dungeonBossRoom == Vector3.zero ? dungeonOrigin : dungeonBossRoom;
            Fx.Banner(inRaid ? "RAID CONCLUÍDA" : "MASMORRA CONCLUÍDA", "abra o baú do chefe", Gui.Accent, 3f);
            Sfx.Play(Snd.Victory, 0.9f, 1f);
            // With no boss, loot is drawn from the zone pool's first definition.
            MonsterDef d = dungeonBoss != null ? dungeonBoss.monsterDef : MonsterDefs.ForZone(dungeonZone)[0];
            var chest = new Interactable { pos = p, radius = 2.6f, prompt = "Abrir baú da masmorra", available = () => !dungeonChestOpen };
            chest.use = () =>
            {
                if (dungeonChestOpen) return;
                dungeonChestOpen = true;
                // Gold scales with boss level: level 22 gives 100 + 440 = 540.
                int g = 100 + dungeonBossLvl * 20;
                Save.gold += g;
                Fx.Text("+" + g + " ouro", p + Vector3.up * 2.2f, Gui.Accent, 1f, 1.4f);
                DropLoot(d, dungeonBossLvl, true, p, true);
                Sfx.Play(Snd.Loot, 0.9f, 1f);
                WorldSave.Save();
            };
            // Subtracting the origin turns the world point into an offset from dungeonRoot.
            VoxelFactory.Cube(dungeonRoot, p - dungeonOrigin + new Vector3(0f, 0.3f, 0f), new Vector3(1.2f, 0.7f, 0.8f), Gui.Accent, true);
            dungeonInteract.Add(chest); interactables.Add(chest);
        }

        /// <summary>Tears the instance down; warp takes the player back to the entrance (not when respawning).</summary>
        void LeaveDungeon(bool warp)
        {
            if (!inDungeon) return;
            inDungeon = inRaid = false;
            // Each mob is taken out of fighters before its object is destroyed.
            foreach (var f in dungeonMonsters) if (f != null) { fighters.Remove(f); Destroy(f.gameObject); }
            dungeonMonsters.Clear();
            // The boss is handled apart because WakeBoss took it out of dungeonMonsters.
            if (dungeonBoss != null) { fighters.Remove(dungeonBoss); Destroy(dungeonBoss.gameObject); }
            dungeonBoss = null;
            foreach (var it in dungeonInteract) interactables.Remove(it);
            dungeonInteract.Clear();
            if (dungeonRoot != null) Destroy(dungeonRoot.gameObject);
            dungeonRoot = null;
            dungeonIndex = -1;
            curZone = (Zone)255;
            if (warp && player != null)
            {
                // The player lands 3 units south of the point where they stood on entering.
                Vector3 back = dungeonExitReturn + new Vector3(0f, 0.2f, -3f);
                player.Teleport(back);
                CameraRig.I?.SnapTo(back + Vector3.up, CameraRig.I.followDist);
                WarpIn(back, Gui.Electric);
            }
            RefreshMusic();
        }
    }
}
