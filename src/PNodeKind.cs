namespace SelvaNex
{
    /// <summary>Tipo de nó da árvore de passivas.</summary>
    public enum PNodeKind
    {
        Start, Minor, Notable, Keystone, Weapon, Skill, Buff
    }
}
