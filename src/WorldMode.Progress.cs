using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Progressão: XP de ascensão, maestria das armas, patentes, arma inicial
        // ------------------------------------------------------------------

        static readonly Color AscCol = new Color(1f, 0.84f, 0.42f);
        static readonly string[] AscStatNames = { "Dano", "Vida", "Crítico", "Vel. de ataque", "Recarga", "Defesa" };
        static readonly string[] AscStatDesc = { "+2% de dano", "+3% de vida", "+1% de chance de crítico", "+1,5% de velocidade de ataque", "-1,5% de recarga", "+2% de defesa" };
        // Per point, as AscStatDesc tells; the stats are the tree's BranchStat, in the same order.
        static readonly float[] AscStatVal = { 0.02f, 0.03f, 0.01f, 0.015f, 0.015f, 0.02f };

        /// <summary>XP needed to climb from ascension level <paramref name="ascLevel"/> to the next.</summary>
        public static int AscXpNeed(int ascLevel) { return 20000 + 4000 * ascLevel; }
        int AscNeed => AscXpNeed(Save.ascLevel);

        /// <summary>Weapon mastery XP from level <paramref name="lv"/> to the next (caps at AscMax).</summary>
        public static int WeaponXpNeed(int lv) { return 80 + 45 * lv * lv; }

        /// <summary>Old saves: six celestial stat slots, and free points = levels not yet spent.</summary>
        void FixAscSave()
        {
            if (Save.ascSpent == null || Save.ascSpent.Length != 6)
            {
                var n = new int[6];
                if (Save.ascSpent != null) System.Array.Copy(Save.ascSpent, n, Mathf.Min(6, Save.ascSpent.Length));
                Save.ascSpent = n;
            }
            Save.ascLevel = Mathf.Clamp(Save.ascLevel, 0, AscMax);
            int spent = 0;
            for (int i = 0; i < 6; i++) { Save.ascSpent[i] = Mathf.Clamp(Save.ascSpent[i], 0, AscStatCap); spent += Save.ascSpent[i]; }
            if (spent + Save.ascPoints != Save.ascLevel) Save.ascPoints = Mathf.Max(0, Save.ascLevel - spent);
        }

        /// <summary>After level 50 all XP fills the ascension track; each level gives one celestial point.</summary>
        void GainAscXp(int amount)
        {
            if (amount <= 0 || Save.ascLevel >= AscMax) return;
            FixAscSave();
            Save.ascXp += amount;
            bool up = false;
            while (Save.ascLevel < AscMax && Save.ascXp >= AscNeed)
            { Save.ascXp -= AscNeed; Save.ascLevel++; Save.ascPoints++; up = true; }
            if (Save.ascLevel >= AscMax) Save.ascXp = 0;
            if (up && player != null)
            {
                Vector3 p = player.transform.position;
                Toast("Ascensão " + Save.ascLevel, "+1 ponto celestial  (Ancião Elarion)", AscCol);
                Fx.Pillar(p, AscCol, 14f, 1.6f, 1f);
                Sfx.Play(Snd.Victory, 0.8f, 1.1f);
                WorldSave.Save();
            }
        }

        /// <summary>Mastery XP for the weapon in hand; at AscMax the weapon ascends.</summary>
        void GainWeaponXp(int amount)
        {
            int w = Mathf.Clamp(Save.weapon, 0, 17);
            if (amount <= 0 || Save.weaponLv[w] >= AscMax) return;
            Save.weaponXp[w] += amount;
            bool up = false;
            while (Save.weaponLv[w] < AscMax && Save.weaponXp[w] >= WeaponXpNeed(Save.weaponLv[w]))
            { Save.weaponXp[w] -= WeaponXpNeed(Save.weaponLv[w]); Save.weaponLv[w]++; up = true; }
            if (Save.weaponLv[w] >= AscMax) Save.weaponXp[w] = 0;
            if (!up || player == null) return;
            ApplyStats(false);
            if (Save.IsAscended(w))
                Fx.Banner(WeaponRegistry.Names[w].ToUpperInvariant() + " - ASCENSÃO", "fale com o Ancião Elarion na Torre Celestial", AscCol, 3f);
            else
                Fx.Text(WeaponRegistry.Names[w] + " nível " + Save.weaponLv[w], player.transform.position + Vector3.up * 3f, player.weapon.FxColor, 1f, 1.4f);
            Sfx.Play(Snd.Rune, 0.6f, 1.2f);
        }

        /// <summary>The elder teaches the flying sword for SwordArtGold.</summary>
        void BuySwordArt()
        {
            if (Save.level >= 50)
            {
                if (Save.gold < SwordArtGold) { Toast("Ouro insuficiente", "precisa de " + SwordArtGold + " de ouro", C("ff8a5c")); return; }
                Save.gold -= SwordArtGold;
            }
            LearnSwordArt();
        }

        // Patentes de Valhar pela honra acumulada.
        static readonly int[] RankHonor = { 0, 100, 300, 700, 1500, 3000, 6000, 12000 };
        static readonly string[] RankNames = { "Recruta", "Soldado", "Cabo", "Sargento", "Tenente", "Capitão", "Comandante", "General" };
        public static string RankOf(int honor)
        {
            int r = 0;
            while (r + 1 < RankHonor.Length && honor >= RankHonor[r + 1]) r++;
            return RankNames[r];
        }

        /// <summary>The local player's team: the same rule that remote players get.</summary>
        int PlayerTeam => RemoteTeam(gen != null ? gen.realm : 0, Save.faction);

        static readonly string[] SoldierNames = { "Bjorn", "Astrid", "Eirik", "Sigrid", "Halvar", "Ingrid", "Leif", "Freya", "Ragnar", "Solveig", "Torvald", "Yrsa", "Gunnar", "Runa", "Ulf", "Hilda" };

        // Escolha inicial: papel (ícone/nome de RoleIcons/RoleNames) e dificuldade de 1 a 3 por arma.
        static readonly int[] StarterRole = { 0, 0, 1, 0, 0, 0, 1, 3, 3, 0, 3, 0, 0, 2, 0, 2, 3, 3 };
        static readonly int[] StarterDiff = { 1, 2, 1, 2, 3, 3, 2, 3, 2, 2, 1, 3, 2, 2, 3, 1, 3, 2 };
        static float starterMinHp = -1f;

        /// <summary>Puts weapon w in the player's hands and restats.</summary>
        void SwitchToWeapon(int w)
        {
            w = Mathf.Clamp(w, 0, 17);
            Save.weapon = w;
            if (player == null) return;
            RefreshEquipment();
            ApplyStats(false);
        }

        /// <summary>Tab: next weapon that has an equipped item (the starter or a forged one).</summary>
        void CycleWeapon()
        {
            if (player == null || player.Busy) return;
            for (int k = 1; k <= 18; k++)
            {
                int w = (Save.weapon + k) % 18;
                if (Save.weaponEquip[w] == 0) continue;
                ChangeWeapon(w);
                Fx.Text(WeaponRegistry.Names[w], player.transform.position + Vector3.up * 2.6f, player.weapon.FxColor, 1f, 0.9f);
                Sfx.Play(Snd.Click, 0.5f, 1.2f);
                return;
            }
        }

        /// <summary>The item equipped on the weapon in hand, or null.</summary>
        Item EquippedItem => Save.items.Find(it => it.uid == Save.weaponEquip[Mathf.Clamp(Save.weapon, 0, 17)]);

        /// <summary>
        /// After a model rebuild or a weapon change: the hands hold the saved weapon again, with
        /// its equipped item's power added to each hit.
        /// </summary>
        void RefreshEquipment()
        {
            if (player == null) return;
            int w = Mathf.Clamp(Save.weapon, 0, 17);
            if (player.weaponId != w) player.SwitchWeapon(w);
            SetChosenSkills(w);
            Item it = EquippedItem;
            player.weaponPower = it != null ? it.power : 0f;
        }
    }
}
