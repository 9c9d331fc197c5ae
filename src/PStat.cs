namespace SelvaNex
{
    /// <summary>Atributo que um nó da árvore de passivas aumenta.</summary>
    public enum PStat
    {
        Hp, Damage, Defense, Crit, CritDmg, Haste, Move, Lifesteal, Cdr, Skill, Regen, Luck, Exp
    }
}
