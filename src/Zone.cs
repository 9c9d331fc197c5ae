namespace SelvaNex
{
    /// <summary>
    /// The world's zones. Zones' per-zone arrays are indexed by this order: the land zones follow
    /// the monster table's progression from the hub outwards (Ruins, the dragon's zone, is 6),
    /// then the places without a level range. A byte, as every terrain cell keeps one.
    /// </summary>
    public enum Zone : byte
    {
        Hub,
        Meadow,
        Forest,
        Desert,
        Swamp,
        Ice,
        Ruins,
        Jungle,
        Volcano,
        Crystal,
        Pirate,
        Ocean,
        Sky,
        City,
        Sea,
        None
    }
}
