using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The 18 weapons: names, class names, base stats and fresh instances. Ids 0..7 are the
    /// forge's templates (WorldMode.Template): espada, espada larga, martelo de guerra, lança,
    /// machado de batalha, claymore, escudo, manopla de artilheiro.
    /// </summary>
    public static class WeaponRegistry
    {
        public static readonly string[] Names =
        {
            "Espada", "Espada Larga", "Martelo de Guerra", "Lança", "Machado de Batalha", "Claymore", "Escudo", "Manopla de Artilheiro", "Arco",
            "Adagas", "Cajado", "Foice", "Manoplas", "Tomo Sagrado", "Chicote", "Leque", "Varinha Rúnica", "Orbe do Vazio"
        };
        public static readonly string[] ClassNames =
        {
            "Guardião", "Espadachim", "Quebrador", "Lanceiro", "Berserker", "Cavaleiro", "Paladino", "Artilheiro", "Arqueiro",
            "Assassino", "Mago", "Ceifador", "Monge", "Sacerdote", "Domador", "Dançarina", "Runista", "Feiticeiro"
        };
        static readonly string[] Colors =
        {
            "8fd0ff", "e8f0ff", "ffb347", "ffd05a", "ff6a4a", "d9b75a", "7ad0ff", "c9a46a", "9be36b",
            "b48cff", "ff8a3d", "8a5cff", "ffcf6a", "fff1a8", "ff7ab8", "ff9ad5", "63e0c8", "7a4aff"
        };
        static readonly float[] Hp = { 130, 110, 150, 120, 145, 135, 165, 100, 95, 100, 90, 115, 125, 105, 110, 100, 95, 95 };
        static readonly float[] Speed = { 6.5f, 7f, 6f, 6.5f, 6.2f, 6.2f, 5.9f, 6.4f, 6.8f, 7.4f, 6.4f, 6.6f, 7.2f, 6.4f, 6.8f, 7.2f, 6.5f, 6.4f };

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
                PreferredRange = pref, MoveSpeed = Speed[i], skills = new[] { k[0], k[1], k[2], k[3], k[4] }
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
