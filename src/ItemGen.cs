namespace SelvaNex
{
    /// <summary>Sorteia equipamentos e runas.</summary>
    public static class ItemGen
    {
    }
}
