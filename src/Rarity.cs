namespace SelvaNex
{
    /// <summary>Raridade dos itens, da mais comum à mais rara (a ordem conta nas comparações).</summary>
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary
    }
}
