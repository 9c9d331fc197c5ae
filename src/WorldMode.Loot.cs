/*
 * Turns kills and ore veins into rewards. Materials go straight into Save.mats. Equipment and
 * runes either enter the bag or become GroundLoot entries, which UpdateGroundLoot animates every
 * frame, picks up once they have landed near the player, and destroys after LootLife seconds.
 * Veins are built as objects with an Interactable near the player and torn down farther away.
 * Mining one gives materials, stores a regrow time that StreamVeins waits for, and, when online,
 * broadcasts the vein's index. veinObjs, veinInter and builtVeins all share the vein index as
 * their key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Drops: materiais, equipamento no chão, veios de minério
        // ------------------------------------------------------------------

        const float LootPickR = 1.8f;
        const float LootLife = 180f;
        const int BagSize = 60;
        bool BagFull => Save.items.Count >= BagSize;
        readonly Dictionary<int, float> veinRegrowAt = new Dictionary<int, float>();

        /// <summary>Chance of an equipment or rune drop: bosses always, elites often, the rest rarely; dungeons double it.</summary>
        public static float LootChance(bool boss, bool elite, bool dungeon)
        {
            // Boss chance is 1, elite 0.45, others 0.07. An elite in a dungeon gets 0.9, and a
            // boss in a dungeon would get 2, which the Min caps at 1.
            float c = boss ? 1f : elite ? 0.45f : 0.07f;
            return Mathf.Min(1f, dungeon ? c * 2f : c);
        }

        /// <summary>Craft material of the monster: usually one or two, bosses a handful.</summary>
        void DropMaterial(MonsterDef d, Vector3 pos)
        {
            if (d.drop < 0 || d.drop >= Save.mats.Length) return;
            // Bosses and elites always get material; other monsters skip it when the roll exceeds
            // 0.55.
            if (!d.boss && !d.elite && rng.NextDouble() > 0.55) return;
            int n = d.boss ? 5 + rng.Next(4) : d.elite ? 2 + rng.Next(2) : 1 + rng.Next(2);
            Save.mats[d.drop] += n;
            Fx.Text("+" + n + " " + Materials.Names[d.drop], pos + Vector3.up * 2.9f, Materials.Colors[d.drop], 0.5f, 1.2f);
        }

        void DropLoot(MonsterDef d, int level, bool isBoss, Vector3 pos, bool dungeon)
        {
            // A boss spawned as one (isBoss) rolls twice. Its chance is 1 on each roll, so it can
            // drop two items.
            int rolls = isBoss ? 2 : 1;
            for (int i = 0; i < rolls; i++)
            {
                if (rng.NextDouble() >= LootChance(isBoss || d.boss, d.elite, dungeon)) continue;
                var rar = ItemGen.RollRarity(rng, level, d.elite, true, isBoss || d.boss);
                // About 80% of drops are equipment and the rest are runes, both at the same rolled
                // rarity.
                Item it = rng.NextDouble() < 0.8 ? ItemGen.Equipment(rng, level, rar, null) : ItemGen.Rune(rng, level, rar);
                // A random offset within 1.4 units keeps several drops from landing on one spot.
                Vector2 o = Random.insideUnitCircle * 1.4f;
                DropItem(it, pos + new Vector3(o.x, 0f, o.y));
            }
        }

        /// <summary>An item pops out onto the ground, with a beam, for the player to walk over.</summary>
        void DropItem(Item it, Vector3 p)
        {
            if (it == null) return;
            // from is taken before p.y is changed. The pop therefore starts one unit above the
            // drop position and ends on the ground.
            var gl = new GroundLoot { item = it, from = p + Vector3.up, born = Time.time, id = ++lootSeq, owner = WorldNet.Online ? WorldNet.I.MyId : 0u, ownerName = Save.charName };
            // The resting point sits 0.4 above the ground at the drop's x and z.
            p.y = GroundHere(p.x, p.z) + 0.4f;
            gl.pos = p;
            gl.root = new GameObject("Loot").transform;
            gl.root.SetParent(root, false);
            gl.root.position = gl.from;
            gl.gem = VoxelFactory.Cube(gl.root, Vector3.zero, new Vector3(0.35f, 0.35f, 0.35f), Gui.Accent, true).transform;
            gl.beam = VoxelFactory.Cube(gl.root, new Vector3(0f, 2f, 0f), new Vector3(0.08f, 4f, 0.08f), Gui.Accent, true).transform;
            groundLoot.Add(gl);
            Sfx.Play(Snd.Loot, 0.6f, 1.1f);
        }

        /// <summary>Straight into the bag; a full bag drops it at the feet instead.</summary>
        void GiveItem(Item it, Vector3 p)
        {
            if (it == null) return;
            // A full bag never loses the item; it lands on the ground, where UpdateGroundLoot
            // keeps it until there is space or it expires.
            if (BagFull) { DropItem(it, p); return; }
            Save.AddItem(it);
            Fx.Text("+ " + it.name, p + Vector3.up * 2.6f, Gui.Accent, 1f, 1.4f);
            Sfx.Play(Snd.Loot, 0.7f, 1f);
        }

        void UpdateGroundLoot()
        {
            if (groundLoot.Count == 0) return;
            Vector3 pp = player.transform.position;
            lootFullMsg -= Time.deltaTime;
            // Iterates backwards because RemoveLoot deletes by index.
            for (int i = groundLoot.Count - 1; i >= 0; i--)
            {
                GroundLoot g = groundLoot[i];
                float age = Time.time - g.born;
                // Loot whose root was destroyed elsewhere, or that is older than 180 seconds, is
                // removed unpicked.
                if (g.root == null || age > LootLife) { RemoveLoot(i); continue; }
                // pula do monstro até o chão em 0,5 s, depois gira e flutua
                g.popT = Mathf.Clamp01(age / 0.5f);
                // The arc is a half sine of height 1.2. At popT 0.5 the loot is 1.2 above the
                // midpoint of from and pos. At popT 1 the arc is 0, leaving only the small bob of
                // plus or minus 0.08.
                Vector3 at = Vector3.Lerp(g.from, g.pos, g.popT) + Vector3.up * (Mathf.Sin(g.popT * Mathf.PI) * 1.2f + Mathf.Sin(Time.time * 3f) * 0.08f);
                g.root.position = at;
                if (g.gem != null) g.gem.localRotation = Quaternion.Euler(0f, Time.time * 90f, 45f);
                // Only local loot that has landed can be taken, and only within 1.8 flat distance
                // and 3 vertical units of the player.
                if (g.remote || g.popT < 1f || Combat.Flat(g.pos - pp).magnitude > LootPickR || Mathf.Abs(g.pos.y - pp.y) > 3f) continue;
                if (BagFull)
                {
                    // lootFullMsg counts down each frame, so the full-bag toast shows at most
                    // every 4 seconds while the item stays on the ground.
                    if (lootFullMsg <= 0f) { Toast("Mochila cheia", "libere espaço no inventário (I)", new Color(1f, 0.55f, 0.35f)); lootFullMsg = 4f; }
                    continue;
                }
                Save.AddItem(g.item);
                Fx.Text("+ " + g.item.name, pp + Vector3.up * 2.6f, Gui.Accent, 1f, 1.4f);
                Sfx.Play(Snd.Coin, 0.7f, 1.3f);
                RemoveLoot(i);
            }
        }

        void RemoveLoot(int i)
        {
            if (groundLoot[i].root != null) Destroy(groundLoot[i].root.gameObject);
            groundLoot.RemoveAt(i);
        }

        /// <summary>Names over loot that another player dropped (only the owner may take it).</summary>
        void DrawLootOwners()
        {
            if (player == null) return;
            foreach (GroundLoot g in groundLoot)
            {
                if (!g.remote || string.IsNullOrEmpty(g.ownerName)) continue;
                Vector3 sp = cam.WorldToScreenPoint(g.pos + Vector3.up * 1.2f);
                // Points behind the camera (z of 0 or less) or more than 30 units away get no
                // label.
                if (sp.z <= 0f || sp.z > 30f) continue;
                // Screen y runs up from the bottom and GUI y runs down, so it is flipped; both are
                // divided by Gui.Scale.
                float gx = sp.x / Gui.Scale, gy = (Screen.height - sp.y) / Gui.Scale;
                Gui.Text(new Rect(gx - 100f, gy - 12f, 200f, 24f), g.ownerName, 13, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            }
        }

        // ---------------- veios de minério ----------------
        void StreamVeins(Vector3 pp)
        {
            if (gen == null) return;
            // The arrays have one slot per vein in gen.veins. A count mismatch reallocates them
            // and empties builtVeins.
            if (veinObjs.Length != gen.veins.Count) { veinObjs = new GameObject[gen.veins.Count]; veinInter = new Interactable[gen.veins.Count]; builtVeins.Clear(); }
            gen.VeinsNear(pp, 140f, veinNear);
            foreach (int i in veinNear)
            {
                if (builtVeins.Contains(i)) continue;
                // A mined vein is not rebuilt until its regrow time has passed.
                if (veinRegrowAt.TryGetValue(i, out float at) && Time.time < at) continue;
                BuildVein(i);
            }
            // Veins are built within 140 units but dropped only past 200, so one in between does
            // not rebuild each frame. Removals are collected first because RemoveVein changes
            // builtVeins, which the loop is enumerating.
            veinDrop.Clear();
            foreach (int i in builtVeins)
                if (Combat.Flat(gen.veins[i].pos - pp).magnitude > 200f) veinDrop.Add(i);
            foreach (int i in veinDrop) RemoveVein(i);
        }

        void BuildVein(int i)
        {
            Vein v = gen.veins[i];
            // The vein is placed on the ground height at its x and z.
            Vector3 p = v.pos; p.y = gen.Ground(p.x, p.z);
            var go = new GameObject("Vein");
            go.transform.SetParent(root, false);
            go.transform.position = p;
            Color c = Materials.Colors[v.mat];
            VoxelFactory.Cube(go.transform, new Vector3(0f, 0.4f, 0f), new Vector3(1.2f, 0.8f, 1f), C("6a6460"), false);
            VoxelFactory.Cube(go.transform, new Vector3(0.2f, 0.7f, -0.3f), new Vector3(0.35f, 0.35f, 0.35f), c, true);
            VoxelFactory.Cube(go.transform, new Vector3(-0.3f, 0.5f, 0.35f), new Vector3(0.3f, 0.3f, 0.3f), c, true);
            int idx = i;
            var it = new Interactable { pos = p, radius = 2.4f, prompt = "Minerar " + Materials.Names[v.mat], use = () => MineVein(idx) };
            interactables.Add(it);
            // Stored under the vein's index so RemoveVein can find the object and the prompt.
            veinObjs[i] = go; veinInter[i] = it;
            builtVeins.Add(i);
        }

        void RemoveVein(int i)
        {
            if (veinObjs[i] != null) Destroy(veinObjs[i]);
            if (veinInter[i] != null) interactables.Remove(veinInter[i]);
            veinObjs[i] = null; veinInter[i] = null;
            builtVeins.Remove(i);
        }

        void MineVein(int i)
        {
            if (mining || player == null) return;
            Vein v = gen.veins[i];
            // Each point of Save.pickaxe adds one: pickaxe 2 gives 4 plus rng.Next(2).
            int n = 2 + Save.pickaxe + rng.Next(2);
            Save.mats[v.mat] += n;
            Fx.Text("+" + n + " " + Materials.Names[v.mat], v.pos + Vector3.up * 2.2f, Materials.Colors[v.mat], 0.9f, 1.3f);
            Fx.Burst(v.pos + Vector3.up * 0.6f, Materials.Colors[v.mat], 16, 4f, 0.1f, 0.6f);
            Sfx.Play(Snd.Anvil, 0.6f, 1.3f);
            // The regrow time is set before removal, so the next StreamVeins call does not rebuild
            // the vein at once.
            veinRegrowAt[i] = Time.time + VeinRegrow;
            RemoveVein(i);
            if (WorldNet.Online)
            {
                var ms = new System.IO.MemoryStream();
                var w = new System.IO.BinaryWriter(ms);
                // The message is the BVein tag followed by the vein index.
                w.Write(BVein); w.Write(i);
                WorldNet.I.SendBroadcast(ms.ToArray());
            }
        }
    }
}
