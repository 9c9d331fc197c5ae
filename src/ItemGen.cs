using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Sorteia equipamentos e runas com o rng do jogo: o mesmo rng e os mesmos argumentos dão o
    /// mesmo item.
    /// </summary>
    public static class ItemGen
    {
        /// <summary>Nome base do equipamento de cada arma ("Espada" de "Espada de Ferro").</summary>
        public static readonly string[] WeaponBase = WeaponRegistry.Names;

        static readonly float[] RarityMult = { 1f, 1.15f, 1.35f, 1.6f, 2f };
        static readonly int[] RaritySockets = { 0, 1, 1, 2, 3 };
        static readonly string[] Elements = { "", "Fogo", "Gelo", "Raio", "Sombra" };
        // Metal pelo nível do item: de 10 em 10 níveis, Cobre, Ferro, Prata, Mitril, Adamantita.
        static readonly int[] TierMetal = { 12, 13, 14, 15, 16 };
        // Bônus que agem no lutador (ApplyStats): a vida e cada atributo do lutador que uma regra lê.
        static readonly PStat[] RolledStats = { PStat.Hp, PStat.Damage, PStat.Defense, PStat.Crit, PStat.Haste, PStat.Move, PStat.Lifesteal, PStat.Cdr, PStat.Skill, PStat.Exp };

        /// <summary>
        /// Raridade de um drop. Nível alto e elite melhoram as chances; sem canLegendary o teto é
        /// Épico; chefe garante pelo menos Épico.
        /// </summary>
        public static Rarity RollRarity(System.Random rng, int level, bool elite, bool canLegendary, bool boss = false)
        {
            double r = rng.NextDouble();
            double boost = Mathf.Clamp(level, 1, 80) * 0.002 + (elite ? 0.15 : 0) + (boss ? 0.25 : 0);
            Rarity rar;
            if (r < 0.01 + boost * 0.2) rar = Rarity.Legendary;
            else if (r < 0.06 + boost * 0.6) rar = Rarity.Epic;
            else if (r < 0.2 + boost) rar = Rarity.Rare;
            else if (r < 0.5 + boost) rar = Rarity.Uncommon;
            else rar = Rarity.Common;
            if (!canLegendary && rar == Rarity.Legendary) rar = Rarity.Epic;
            if (boss && rar < Rarity.Epic) rar = Rarity.Epic;
            return rar;
        }

        /// <summary>Equipamento de uma arma (sorteada quando weapon é null).</summary>
        public static Item Equipment(System.Random rng, int level, Rarity rar, int? weapon = null)
        {
            level = Mathf.Max(1, level);
            int w = weapon ?? rng.Next(WeaponBase.Length);
            var it = Base(level, rar, w);
            // Bônus de um atributo a partir de Incomum.
            if (rar > Rarity.Common) RollStat(rng, it, 1f);
            return it;
        }

        /// <summary>Runa: um atributo só, mais forte que o do equipamento, e um elemento.</summary>
        public static Item Rune(System.Random rng, int level, Rarity rar)
        {
            var it = new Item { rune = true, rarity = rar, level = Mathf.Max(1, level), element = 1 + rng.Next(Elements.Length - 1) };
            RollStat(rng, it, 1.5f);
            it.name = "Runa de " + Elements[it.element];
            return it;
        }

        /// <summary>A arma inicial: comum, nível 1, sem bônus.</summary>
        public static Item Starter(int w) => Base(1, Rarity.Common, w);

        static Item Base(int level, Rarity rar, int w)
        {
            int metal = TierMetal[Mathf.Clamp((level - 1) / 10, 0, TierMetal.Length - 1)];
            return new Item
            {
                weapon = w, rarity = rar, level = level, sockets = RaritySockets[(int)rar],
                power = Mathf.RoundToInt((6f + level * 2.2f) * RarityMult[(int)rar]),
                name = WeaponBase[w] + " de " + Materials.Names[metal].Replace("Minério de ", "")
            };
        }

        static void RollStat(System.Random rng, Item it, float mult)
        {
            it.stat = RolledStats[rng.Next(RolledStats.Length)];
            // Ex.: nível 10 Raro: 0.02 * 1.5 * 1.35 = 0.0405 (4%).
            float v = 0.02f * (1f + it.level * 0.05f) * RarityMult[(int)it.rarity] * mult;
            it.value = Mathf.Round(v * 1000f) / 1000f;
        }
    }
}
