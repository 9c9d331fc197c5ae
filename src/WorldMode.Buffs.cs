/*
 * Four support skills, bound to keys 1 to 4 and unlocked through passive tree nodes, each add a
 * timed entry to the shared buffs list. BuffVal sums the live value of one kind. UpdateBuffs drops
 * expired entries and redoes the stats. The draw methods show the skill slots, the remaining times
 * and pips over the head. The static tables run in parallel by skill slot: slot 2 is the move
 * skill with value 0.2, its mark stat and its green colour. Party skills are also relayed to group
 * members when online.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Habilidades de apoio (teclas 1-4, liberadas na árvore) e buffs ativos
        // ------------------------------------------------------------------

        static readonly BuffSkillDef[] BuffSkills =
        {
            new BuffSkillDef { name = "Grito de Guerra", desc = "+20% de dano por 12s para você e o grupo.", cd = 40f, dur = 12f, party = true },
            new BuffSkillDef { name = "Pele de Pedra", desc = "+25% de defesa por 10s.", cd = 45f, dur = 10f },
            new BuffSkillDef { name = "Vento Veloz", desc = "+20% de movimento por 8s para você e o grupo.", cd = 35f, dur = 8f, party = true },
            new BuffSkillDef { name = "Bênção da Fortuna", desc = "+30% de experiência por 60s.", cd = 120f, dur = 60f },
        };
        /// <summary>
        /// Parallel to BuffSkills: entry i of each of these arrays belongs to skill slot i, so they
        /// must keep the same length and order.
        /// </summary>
        static readonly BuffKind[] BuffSkillKind = { BuffKind.Damage, BuffKind.Defense, BuffKind.Move, BuffKind.Xp };
        static readonly float[] BuffSkillVal = { 0.2f, 0.25f, 0.2f, 0.3f };
        static readonly Fighter.BuffStat[] BuffMarkStat = { Fighter.BuffStat.Damage, Fighter.BuffStat.Defense, Fighter.BuffStat.Move, Fighter.BuffStat.Exp };
        static readonly Color[] BuffCol = { new Color(1f, 0.45f, 0.35f), new Color(0.7f, 0.75f, 0.85f), new Color(0.45f, 1f, 0.7f), new Color(0.8f, 0.6f, 1f) };

        /// <summary>Total of the active buffs of one kind (0.2 = +20%).</summary>
        float BuffVal(BuffKind k)
        {
            float v = 0f;
            // Expiry is checked here as well as in UpdateBuffs, so a buff past its end adds
            // nothing even before it is removed from the list.
            foreach (Buff b in buffs) if (b.kind == k && b.until > Time.time) v += b.value;
            return v;
        }

        bool BuffUnlocked(int i)
        {
            // A slot is unlocked when any learned passive id that is a valid Tree index names that
            // slot in its buff field; out-of-range ids are skipped.
            foreach (int id in Save.passives)
                if (id >= 0 && id < Tree.Count && Tree[id].buff == i) return true;
            return false;
        }

        void AddBuff(BuffKind k, float value, float dur)
        {
            // Removing every entry of the kind first makes a recast refresh the timer and value
            // instead of stacking, so Grito de Guerra cast twice still gives +20%.
            buffs.RemoveAll(b => b.kind == k);
            buffs.Add(new Buff { kind = k, value = value, until = Time.time + dur });
            // Stats are recomputed right away; UpdateBuffs only recomputes when an entry expires.
            ApplyStats(false);
        }

        /// <summary>Cooldowns tick and keys 1-4 cast the unlocked support skills.</summary>
        void UpdateBuffSkills(float dt)
        {
            // Cooldowns tick before the early return, so they keep recharging while the player is
            // dead, chatting or input is locked.
            for (int i = 0; i < buffCd.Length; i++) buffCd[i] = Mathf.Max(0f, buffCd[i] - dt);
            if (player == null || !player.IsAlive || dead || InputLocked || chatOpen) return;
            for (int i = 0; i < BuffSkills.Length; i++)
            {
                // Slot index maps to number keys: 0 to Alpha1 through 3 to Alpha4.
                bool key = i == 0 ? InputUtil.KeyDown(KeyCode.Alpha1) : i == 1 ? InputUtil.KeyDown(KeyCode.Alpha2)
                    : i == 2 ? InputUtil.KeyDown(KeyCode.Alpha3) : InputUtil.KeyDown(KeyCode.Alpha4);
                if (key) CastBuffSkill(i);
            }
        }

        void CastBuffSkill(int i)
        {
            // The selected slot is recorded even when the cast is refused below.
            buffSlotSel = i;
            BuffSkillDef d = BuffSkills[i];
            Vector3 p = player.transform.position;
            // Unlock is checked before cooldown, so a locked slot shows the tree hint rather than
            // the recharge text.
            if (!BuffUnlocked(i)) { Fx.Text("Aprenda na árvore (K)", p + Vector3.up * 2.6f, Color.white, 0.9f, 1f); return; }
            if (buffCd[i] > 0f) { Fx.Text("Recarregando", p + Vector3.up * 2.6f, Color.white, 0.9f, 0.8f); return; }
            // The cooldown starts only after both checks pass; Bênção da Fortuna, for example,
            // then waits 120 s, twice its 60 s duration.
            buffCd[i] = d.cd;
            AddBuff(BuffSkillKind[i], BuffSkillVal[i], d.dur);
            SupportFx.BuffMark(player, BuffMarkStat[i], BuffSkillVal[i]);
            Fx.Ring(p, 0.4f, BuffCol[i], 40, d.party ? 8f : 3f, 0.2f, 0.25f, 0.6f);
            Fx.Text(d.name, p + Vector3.up * 2.6f, BuffCol[i], 1f, 1.2f);
            Sfx.Play(Snd.Rune, 0.6f, 1.1f);
            if (d.party && WorldNet.Online)
            {
                // A two-byte relay: the SSupport tag and the skill slot. The local player is
                // skipped because it already applied the buff above.
                byte[] pl = { SSupport, (byte)i };
                foreach (uint id in partyIds) if (id != WorldNet.I.MyId) WorldNet.I.SendRelay(id, pl);
            }
        }

        /// <summary>Expired buffs leave and the stats are redone.</summary>
        void UpdateBuffs()
        {
            if (buffs.RemoveAll(b => b.until <= Time.time) > 0) ApplyStats(false);
        }

        void DrawBuffBar()
        {
            // Four 44 px slots with 8 px gaps start 104 px left of centre, so the row spans about
            // W/2-104 to W/2+96. A locked slot still keeps its position, which leaves a gap.
            float s = 44f, x = Gui.W / 2f - 2 * (s + 8f), y = Gui.H - 150f;
            for (int i = 0; i < BuffSkills.Length; i++)
            {
                if (!BuffUnlocked(i)) continue;
                Rect r = new Rect(x + i * (s + 8f), y, s, s);
                Gui.GlassInset(r, 10);
                // A charging slot is dimmed to 45% and shows the seconds rounded up, so 3.2 s left
                // reads 4.
                Gui.RoundRect(new Rect(r.x + 6, r.y + 6, s - 12, s - 12), BuffCol[i] * (buffCd[i] > 0f ? 0.45f : 1f), 8);
                if (buffCd[i] > 0f) Gui.Text(r, Mathf.CeilToInt(buffCd[i]).ToString(), 16, Color.white, TextAnchor.MiddleCenter, 1);
                Gui.KeyCap(new Rect(r.x - 4, r.yMax - 16, 20, 20), (i + 1).ToString());
            }
            int n = 0;
            foreach (Buff b in buffs)
            {
                float left = b.until - Time.time;
                if (left <= 0f) continue;
                // Active-buff chips start just right of the slot row, 64 px apart. The label reads
                // +25% 10s for value 0.25 with 9.1 s left.
                Rect r = new Rect(Gui.W / 2f + 2 * (s + 8f) + 12f + n * 64f, y + 6f, 58f, 32f);
                Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.5f), 8);
                Gui.Text(r, "+" + Mathf.RoundToInt(b.value * 100f) + "% " + Mathf.CeilToInt(left) + "s", 12, Color.white, TextAnchor.MiddleCenter, 1);
                n++;
            }
        }

        /// <summary>Small pips over the player's head, one per active buff.</summary>
        void DrawBuffMarks()
        {
            if (player == null || buffs.Count == 0 || cam == null) return;
            Vector3 sp = cam.WorldToScreenPoint(player.transform.position + Vector3.up * 2.5f);
            if (sp.z <= 0f) return;
            // Screen points have their origin at the bottom left and the GUI at the top left, so y
            // is flipped before dividing by the GUI scale. A z of zero or less above means the
            // point is behind the camera.
            float gx = sp.x / Gui.Scale, gy = (Screen.height - sp.y) / Gui.Scale;
            int n = 0;
            foreach (Buff b in buffs)
            {
                if (b.until <= Time.time) continue;
                int i = System.Array.IndexOf(BuffSkillKind, b.kind);
                // The row is offset by the full list count, expired entries included, with one 14
                // px step per drawn pip. A kind absent from BuffSkillKind falls back to the accent
                // colour.
                Gui.RoundRect(new Rect(gx - buffs.Count * 7f + n * 14f, gy, 10f, 10f), i >= 0 ? BuffCol[i] : Gui.Accent, 5f);
                n++;
            }
        }
    }
}
