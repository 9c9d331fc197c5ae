/*
 * Defines the passive tree as a shared node graph built once on first use, and the screen for
 * spending points on it. BuildTree lays out a start node, six radial stat branches joined in a
 * ring at their notables with a buff node beside a notable when a buff skill exists for it, and
 * eighteen weapon branches that all begin at one point. AddNode keeps each node's id equal to its
 * list index and links nodes both ways. CanTake and TreeStat read the graph against Save.passives,
 * TakeNode spends a point and reapplies stats, and DrawTree pans, zooms and draws only the chosen
 * weapon's branch beside the stat branches. On an ascended weapon, the ascension skill node also
 * toggles its Q/E key in Save.ascKeys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Árvore de passivas (K): nós em Save.passives, um ponto por nó
        // ------------------------------------------------------------------

        static readonly PStat[] BranchStat = { PStat.Damage, PStat.Hp, PStat.Crit, PStat.Haste, PStat.Cdr, PStat.Defense };
        /// <summary>
        /// This array and MinorVal are indexed by a stat's int value, so their order has to follow
        /// PStat.
        /// </summary>
        static readonly string[] PStatNames = { "Vida", "Dano", "Defesa", "Crítico", "Dano crítico", "Vel. de ataque", "Movimento", "Roubo de vida", "Recarga", "Poder de habilidade", "Regeneração", "Sorte", "Experiência" };
        /// <summary>
        /// The per-point value of a minor node for each stat. Notables use three times this value
        /// and keystones six times.
        /// </summary>
        static readonly float[] MinorVal = { 0.04f, 0.03f, 0.03f, 0.015f, 0.03f, 0.02f, 0.02f, 0.01f, 0.02f, 0.03f, 0.005f, 0.03f, 0.03f };

        /// <summary>
        /// Built on the first read of Tree and shared by every caller. Node ids are positions in
        /// this list.
        /// </summary>
        static List<PNode> tree;
        /// <summary>The whole tree: the start, six stat branches with their buff skills, and one branch per weapon.</summary>
        public static List<PNode> Tree { get { if (tree == null) tree = BuildTree(); return tree; } }

        static PNode AddNode(List<PNode> l, PNodeKind kind, string name, Vector2 pos, int linkTo)
        {
            // Using the list count as the id keeps t[id] lookups valid, as long as nodes are never
            // removed or reordered.
            var n = new PNode { id = l.Count, kind = kind, name = name, pos = pos };
            l.Add(n);
            // Links are stored on both nodes, so adjacency can be checked from either end.
            if (linkTo >= 0) { n.links.Add(linkTo); l[linkTo].links.Add(n.id); }
            return n;
        }

        static List<PNode> BuildTree()
        {
            var l = new List<PNode>();
            // The start node gets id 0, and it is the node every stat branch's first node links
            // to.
            AddNode(l, PNodeKind.Start, "Origem", Vector2.zero, -1).desc = "O começo de todos os caminhos.";
            var notables = new int[6];
            for (int b = 0; b < 6; b++)
            {
                // Branches are spread 60° apart around the origin.
                float a = b * Mathf.PI / 3f;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                PStat st = BranchStat[b];
                int prev = 0;
                for (int k = 1; k <= 9; k++)
                {
                    // Of the nine nodes, the 5th is a notable, the 9th a keystone and the rest are
                    // minors, each 90 units further out, so a keystone sits 810 units from the
                    // origin.
                    PNodeKind kind = k == 5 ? PNodeKind.Notable : k == 9 ? PNodeKind.Keystone : PNodeKind.Minor;
                    float mult = kind == PNodeKind.Notable ? 3f : kind == PNodeKind.Keystone ? 6f : 1f;
                    var n = AddNode(l, kind, kind == PNodeKind.Minor ? PStatNames[(int)st] : (kind == PNodeKind.Notable ? "Mestre: " : "Lenda: ") + PStatNames[(int)st], dir * (k * 90f), prev);
                    n.group = b;
                    n.stats.Add(st); n.vals.Add(MinorVal[(int)st] * mult);
                    // Keystones also give a bonus of twice the minor Hp value.
                    if (kind == PNodeKind.Keystone) { n.stats.Add(PStat.Hp); n.vals.Add(MinorVal[(int)PStat.Hp] * 2f); }
                    // Branch b's notable gets id 1 + 9b + 4, so branch 0's is 5 and branch 1's is
                    // 14.
                    if (kind == PNodeKind.Notable) notables[b] = n.id;
                    prev = n.id;
                }
            }
            // Anel entre os nós notáveis, e uma habilidade de apoio ao lado de cada um.
            for (int b = 0; b < 6; b++)
            {
                int a = notables[b], c = notables[(b + 1) % 6];
                // Each notable links to the next branch's notable, and branch 5 wraps to branch 0,
                // closing a six-link ring.
                l[a].links.Add(c); l[c].links.Add(a);
                if (b >= BuffSkills.Length) continue;
                // Turning the notable's position 90° gives a sideways offset of 90 units, so the
                // buff node sits beside the branch and not along it.
                Vector2 side = new Vector2(-l[a].pos.y, l[a].pos.x).normalized * 90f;
                var bn = AddNode(l, PNodeKind.Buff, BuffSkills[b].name, l[a].pos + side, a);
                bn.buff = b; bn.group = b; bn.desc = BuffSkills[b].desc;
            }
            // Ramos das armas: a raiz vem com a arma; habilidades e dano pedem nível da arma.
            for (int w = 0; w < 18; w++)
            {
                Vector2 o = new Vector2(0f, 1100f);
                // Every root sits at the same point with no link. Roots count as owned through
                // weaponRoot, so their first Maestria node can be taken.
                var rootNode = AddNode(l, PNodeKind.Weapon, "Arma " + (w + 1), o, -1);
                rootNode.weapon = w; rootNode.weaponRoot = true; rootNode.group = 6 + w;
                int[] req = { 5, 10, 15, 20 };
                int prev = rootNode.id;
                // The four nodes need weapon levels 5, 10, 15 and 20. The third, at level 15, is
                // the ascension skill node, and the others each add 5% damage.
                for (int k = 0; k < 4; k++)
                {
                    bool skill = k == 2;   // Q, E and R come with the weapon: its one skill node is the ascension's
                    var n = AddNode(l, skill ? PNodeKind.Skill : PNodeKind.Minor, skill ? "Habilidade 4" : "Maestria", o + new Vector2(0f, 90f * (k + 1)), prev);
                    n.weapon = w; n.group = 6 + w; n.reqWeaponLevel = req[k];
                    if (skill) n.skill = AscSlot;
                    else { n.stats.Add(PStat.Damage); n.vals.Add(0.05f); }
                    prev = n.id;
                }
            }
            return l;
        }

        static bool Owned(PNode n, ICollection<int> taken)
        {
            // The start node and weapon roots are owned without being stored, so they never use up
            // a point.
            return n.kind == PNodeKind.Start || n.weaponRoot || taken.Contains(n.id);
        }

        /// <summary>
        /// A node can be taken with a free point when it touches an owned node and, on a weapon
        /// branch, that weapon has reached the node's level. The start and weapon roots come free.
        /// </summary>
        public static bool CanTake(int id, ICollection<int> taken, int pointsFree, int[] weaponLv)
        {
            var t = Tree;
            // Out-of-range ids and having no free points both refuse the node.
            if (id < 0 || id >= t.Count || pointsFree <= 0) return false;
            PNode n = t[id];
            if (Owned(n, taken)) return false;
            // Weapon nodes need that weapon's level to be at least the node's requirement, and a
            // null level array refuses them.
            if (n.weapon >= 0 && (weaponLv == null || weaponLv[n.weapon] < n.reqWeaponLevel)) return false;
            // Reachability is one step: any linked node that is owned allows the take.
            foreach (int k in n.links) if (Owned(t[k], taken)) return true;
            return false;
        }

        /// <summary>Sum of one stat over the taken nodes; weapon nodes count only for the weapon in hand.</summary>
        public static float TreeStat(PStat s, ICollection<int> taken, int weapon)
        {
            float v = 0f;
            var t = Tree;
            foreach (int id in taken)
            {
                // Ids out of range for the current tree are skipped and not treated as errors.
                if (id < 0 || id >= t.Count) continue;
                PNode n = t[id];
                // Example: two taken Maestria nodes of weapon 3 give 0.10 damage while weapon 3 is
                // in hand, and nothing for any other weapon.
                if (n.weapon >= 0 && n.weapon != weapon) continue;
                for (int i = 0; i < n.stats.Count; i++) if (n.stats[i] == s) v += n.vals[i];
            }
            return v;
        }

        // A weapon branch's "Habilidade 4": pool slot 3, the weapon's ascension skill.
        const int AscSlot = 3;

        /// <summary>Where weapon w's ascension skill goes (1 Q, 2 E, 0 nowhere): it needs the elder's ascension and its node taken.</summary>
        int AscKey(int w)
        {
            // Returns 0 unless the weapon's ascension bit is set and its ascension skill node is
            // in Save.passives. Otherwise it returns the stored key.
            bool ok = (Save.ascWeapons & (1 << w)) != 0 && Tree.Exists(n => n.weapon == w && n.skill == AscSlot && Save.passives.Contains(n.id));
            return ok ? Save.ascKeys[w] : 0;
        }

        /// <summary>Q and E of weapon w in hand: its own skills, or its ascension skill on the key chosen in K.</summary>
        void SetChosenSkills(int w)
        {
            var s = player.weapon.skills;
            var kit = WeaponKit.Kits[w];
            int key = AscKey(w);
            // Key 1 puts kit entry 4 on slot 1 and key 2 puts it on slot 2. Key 0 keeps the kit's
            // own skills on both.
            s[1] = key == 1 ? kit[4] : kit[1];
            s[2] = key == 2 ? kit[4] : kit[2];
        }

        void TakeNode(PNode n)
        {
            // The ascension skill's node on an ascended weapon: taken, it puts the skill on Q; each click after moves it to E, off, Q.
            bool asc = n.skill == AscSlot && (Save.ascWeapons & (1 << n.weapon)) != 0, again = asc && Owned(n, Save.passives);
            if (!again && !CanTake(n.id, Save.passives, Save.PointsFree, Save.weaponLv))
            {
                Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                return;
            }
            if (!again) Save.passives.Add(n.id);
            // The first take sets Q (1). Each click after that steps 1 → 2 → 0 → 1, that is Q, E,
            // none, Q.
            if (asc) Save.ascKeys[n.weapon] = again ? (Save.ascKeys[n.weapon] + 1) % 3 : 1;
            // Stats and equipment are rebuilt after every change so the new node or key takes
            // effect at once.
            ApplyStats(false);
            RefreshEquipment();
            Sfx.Play(Snd.Rune, 0.6f, 1.3f);
            WorldSave.Save();
        }

        string NodeText(PNode n)
        {
            string s = n.name;
            // Skill nodes take their name from the weapon's skill pool, but only while a player
            // exists. Weapon roots show the weapon's name.
            if (n.skill >= 0 && player != null) s = WeaponRegistry.Sample(n.weapon).PoolName(n.skill);
            else if (n.weaponRoot) s = WeaponRegistry.Names[n.weapon];
            // Rounds to one decimal place, for example 0.05 becomes 50 / 10 = 5%.
            for (int i = 0; i < n.stats.Count; i++) s += "\n+" + Mathf.RoundToInt(n.vals[i] * 1000f) / 10f + "% " + PStatNames[(int)n.stats[i]];
            if (n.buff >= 0) s += "\n" + n.desc;
            if (n.reqWeaponLevel > 0) s += "\nPede " + WeaponRegistry.Names[n.weapon] + " nível " + n.reqWeaponLevel;
            if (n.skill == AscSlot)
                s += (Save.ascWeapons & (1 << n.weapon)) == 0 ? "\nPede a Ascensão da arma (Ancião Elarion)" : "\nTecla: " + new[] { "nenhuma", "Q", "E" }[AscKey(n.weapon)] + "  (clique para trocar)";
            return s;
        }

        void DrawTree()
        {
            var ev = Event.current;
            Rect p = new Rect(40, 40, Gui.W - 80, Gui.H - 80);
            Gui.GlassPanel(p, 18);
            Gui.Text(new Rect(p.x + 26, p.y + 14, 600, 40), "ÁRVORE DE HABILIDADES", 30, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(p.x + 26, p.y + 52, 900, 26), "Pontos livres: " + Save.PointsFree + "   •   clique num nó vizinho para aprender   •   arraste para mover, role para zoom", 16, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            if (Gui.Button(new Rect(p.xMax - 180, p.y + 16, 150, 44), "FECHAR", Gui.PanelLight, 18)) { showTree = false; return; }
            // Shows the tab picked with the button, or else the weapon in hand clamped to 0–17.
            // The button cycles through all 18 weapon branches.
            int w = loadoutWeaponTab >= 0 ? loadoutWeaponTab : Mathf.Clamp(Save.weapon, 0, 17);
            if (Gui.Button(new Rect(p.xMax - 520, p.y + 16, 320, 44), "Ramo: " + WeaponRegistry.Names[w] + "  (trocar)", Gui.PanelLight, 16))
                loadoutWeaponTab = (w + 1) % 18;

            Rect view = new Rect(p.x + 16, p.y + 90, p.width - 32, p.height - 106);
            if (view.Contains(ev.mousePosition))
            {
                // Each wheel step changes zoom by 0.05 times the scroll delta, kept between 0.25
                // and 1.4.
                if (ev.type == EventType.ScrollWheel) { treeTargetZoom = Mathf.Clamp(treeTargetZoom - ev.delta.y * 0.05f, 0.25f, 1.4f); ev.Use(); }
                // A left press inside the view starts a drag. Whether it becomes a click is
                // decided on release.
                if (ev.type == EventType.MouseDown && ev.button == 0) { treeDrag = true; treeDragMoved = false; treeDragLast = ev.mousePosition; }
            }
            if (treeDrag && ev.type == EventType.MouseDrag)
            {
                Vector2 d = ev.mousePosition - treeDragLast;
                // Moving more than 2 pixels (a squared length above 4) marks the press as a drag,
                // so its release does not take a node.
                if (d.sqrMagnitude > 4f) treeDragMoved = true;
                // Dividing by zoom makes the content follow the mouse pixel for pixel at any zoom.
                treeTargetPan += d / treeZoom; treeDragLast = ev.mousePosition;
            }
            // Zoom and pan ease toward their targets on each GUI event and do not jump.
            treeZoom = Mathf.Lerp(treeZoom, treeTargetZoom, 0.2f);
            treePan = Vector2.Lerp(treePan, treeTargetPan, 0.3f);
            Vector2 c = view.center;
            // Os ramos das armas ficam abaixo: mostra só o da arma escolhida, junto à origem.
            Vector2 Pos(PNode n) { Vector2 q = n.weapon >= 0 ? n.pos - new Vector2(0f, 1100f) + new Vector2(0f, 950f) : n.pos; return c + (q + treePan) * treeZoom; }
            var t = Tree;
            foreach (PNode n in t)
            {
                if (n.weapon >= 0 && n.weapon != w) continue;
                foreach (int k in n.links)
                {
                    // Each link is stored on both nodes, so it is drawn only from the lower id to
                    // avoid drawing it twice.
                    if (k < n.id) continue;
                    Vector2 a = Pos(n), b = Pos(t[k]);
                    // A link is skipped only when both of its ends are outside the view.
                    if (!view.Contains(a) && !view.Contains(b)) continue;
                    bool lit = Owned(n, Save.passives) && Owned(t[k], Save.passives);
                    Vector2 m = (a + b) / 2f;
                    float len = (b - a).magnitude;
                    var mtx = GUI.matrix;
                    // The line is a 4-pixel rect rotated about its midpoint. The matrix is saved
                    // first and restored afterwards, so the rotation does not affect later
                    // drawing.
                    GUIUtility.RotateAroundPivot(Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg, m * Gui.Scale);
                    Gui.Rect(new Rect(m.x - len / 2f, m.y - 2f, len, 4f), lit ? Gui.Accent : new Color(1, 1, 1, 0.18f));
                    GUI.matrix = mtx;
                }
            }
            PNode hover = null;
            foreach (PNode n in t)
            {
                if (n.weapon >= 0 && n.weapon != w) continue;
                Vector2 q = Pos(n);
                if (!view.Contains(q)) continue;
                // Minors are 26 pixels, start and keystones 50, and other kinds 38, scaled by zoom
                // but never below 0.6 times.
                float s = (n.kind == PNodeKind.Minor ? 26f : n.kind == PNodeKind.Keystone || n.kind == PNodeKind.Start ? 50f : 38f) * Mathf.Max(0.6f, treeZoom);
                Rect r = new Rect(q.x - s / 2f, q.y - s / 2f, s, s);
                bool own = Owned(n, Save.passives);
                bool can = CanTake(n.id, Save.passives, Save.PointsFree, Save.weaponLv);
                Color col = own ? Gui.Accent : can ? new Color(0.55f, 0.9f, 1f) : new Color(0.3f, 0.3f, 0.36f);
                Gui.RoundRect(r, col, n.kind == PNodeKind.Minor ? s / 2f : 8f);
                if (n.buff >= 0 || n.skill >= 0) Gui.RoundFrame(r, Color.white, 2f, 8f);
                // When nodes overlap, the last one drawn under the cursor wins the hover.
                if (r.Contains(ev.mousePosition)) hover = n;
            }
            if (ev.type == EventType.MouseUp && ev.button == 0)
            {
                // A node is taken only on a release that ends a press started inside the view
                // without any drag movement.
                if (treeDrag && !treeDragMoved && hover != null) TakeNode(hover);
                treeDrag = false;
            }
            if (hover != null)
            {
                Rect tip = new Rect(ev.mousePosition.x + 18, ev.mousePosition.y + 10, 320, 120);
                Gui.GlassPanel(tip, 12);
                Gui.Para(new Rect(tip.x + 12, tip.y + 10, tip.width - 24, tip.height - 20), NodeText(hover), 15, Color.white);
            }
        }
    }
}
