using UnityEngine;

namespace SelvaNex
{
    /// <summary>The 18 weapons: names, class names, base stats and fresh instances.</summary>
    public static class WeaponRegistry
    {
        public static readonly string[] Names =
        {
            "Espada", "Lança", "Arco", "Machado", "Martelo", "Adagas", "Cajado", "Katana", "Foice",
            "Manoplas", "Besta", "Tomo Sagrado", "Chicote", "Escudo", "Leque", "Alabarda", "Varinha Rúnica", "Orbe do Vazio"
        };
        public static readonly string[] ClassNames =
        {
            "Guardião", "Lanceiro", "Arqueiro", "Berserker", "Quebrador", "Assassino", "Mago", "Samurai", "Ceifador",
            "Monge", "Caçador", "Sacerdote", "Domador", "Paladino", "Dançarina", "Cavaleiro", "Runista", "Feiticeiro"
        };
        static readonly string[] Colors =
        {
            "8fd0ff", "ffd05a", "9be36b", "ff6a4a", "ffb347", "b48cff", "ff8a3d", "e8f0ff", "8a5cff",
            "ffcf6a", "c9a46a", "fff1a8", "ff7ab8", "7ad0ff", "ff9ad5", "d9b75a", "63e0c8", "7a4aff"
        };
        static readonly float[] Hp = { 130, 120, 95, 145, 150, 100, 90, 110, 115, 125, 100, 105, 110, 165, 100, 135, 95, 95 };
        static readonly float[] Speed = { 6.5f, 6.5f, 6.8f, 6.2f, 6f, 7.4f, 6.4f, 7f, 6.6f, 7.2f, 6.4f, 6.4f, 6.8f, 5.9f, 7.2f, 6.2f, 6.5f, 6.4f };

        /// <summary>A new weapon of index i (0..17), with fresh cooldowns.</summary>
        public static Weapon Sample(int i)
        {
            i = Mathf.Clamp(i, 0, Names.Length - 1);
            var k = WeaponKit.Kits[i];
            // Ranged kits keep their distance at 60% of the basic's reach.
            float pref = k[0].kind == WeaponKit.Kind.Shot ? k[0].range * 0.6f : k[0].range;
            return new Weapon
            {
                id = i, Name = Names[i], FxColor = VoxelFactory.Hex(Colors[i]), MaxHp = Hp[i],
                PreferredRange = pref, MoveSpeed = Speed[i], skills = new[] { k[0], k[1], k[2], k[3] }
            };
        }

        /// <summary>A monster's weapon from its def: its attacks, hp and speed.</summary>
        public static Weapon ForMonster(MonsterDef d) => new Weapon
        {
            Name = d.name, FxColor = d.fx, MaxHp = d.hp, PreferredRange = d.range, MoveSpeed = d.speed,
            skills = WeaponKit.ForMonster(d)
        };
    }
}
