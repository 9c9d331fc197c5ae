/*
 * Checks MonsterDefs' lookup tables against the level ranges in Zones. It covers the per-zone
 * pools of plain monsters, the elites, the abyss monsters, and the region, dungeon and elite
 * variants derived from base defs. Zones without a pool share the meadow's, and -1 marks a zone
 * with no boss.
 */
using SelvaNex;
using Xunit;

public class MonsterTests
{
    // What world generation draws for a zone: its own plain monsters, within the zone's range,
    // and its own elites apart.
    [Theory]
    [InlineData(Zone.Meadow)]
    [InlineData(Zone.Ruins)]
    [InlineData(Zone.Crystal)]
    public void ZonePoolHoldsItsOwnMonstersInItsLevelRange(Zone z)
    {
        var pool = MonsterDefs.ForZone(z);
        Assert.NotEmpty(pool);
        foreach (var d in pool)
        {
            Assert.Equal(z, d.zone);
            // A zone pool holds plain monsters only; every special flag must be off.
            Assert.False(d.boss || d.elite || d.raid || d.abyss || d.dummy, d.name);
            Assert.InRange(d.lvMin, Zones.MinLv[(int)z], Zones.MaxLv[(int)z]);
            // Each def's level span must fit inside its zone's range, with lvMax never below
            // lvMin.
            Assert.InRange(d.lvMax, d.lvMin, Zones.MaxLv[(int)z]);
        }
        foreach (var e in MonsterDefs.ElitesFor(z))
            Assert.True(e.elite && !e.raid && e.zone == z, e.name);
    }

    [Theory]
    [InlineData(Zone.Hub)]
    [InlineData(Zone.Ocean)]
    public void ZoneWithoutPoolFallsBackToMeadow(Zone z)
    {
        // Same, not Equal: the fallback hands back the meadow's own collection.
        Assert.Same(MonsterDefs.ForZone(Zone.Meadow), MonsterDefs.ForZone(z));
        Assert.Null(MonsterDefs.ElitesFor(z));
        Assert.Equal(-1, MonsterDefs.RegionBoss(z));
        Assert.Equal(-1, MonsterDefs.DungeonBoss(z));
    }

    [Fact]
    public void SeaMonstersStayInTheAbyssList()
    {
        Assert.NotEmpty(MonsterDefs.Abyss);
        Assert.All(MonsterDefs.Abyss, d => Assert.True(d.abyss && d.zone == Zone.Ocean));
    }

    // The table's levels are moved onto the zones' ranges before the raid monsters come in.
    [Fact]
    public void RemapMovesTableLevelsButNotRaids()
    {
        var dragon = MonsterDefs.Get(MonsterDefs.BossId);
        Assert.Equal(Zone.Ruins, dragon.zone);
        Assert.Equal(6, (int)Zone.Ruins); // the dragon's mood is read as Zones.Fog[6]
        // The dragon's lowest level is pinned to the top of the ruins range.
        Assert.Equal(Zones.MaxLv[(int)Zone.Ruins], dragon.lvMin);
        var guard = MonsterDefs.Get(MonsterDefs.CryptGuardId);
        Assert.Equal(19, guard.lvMin);
        Assert.Equal(21, guard.lvMax);
        Assert.Equal(1, MonsterDefs.Get(MonsterDefs.DummyId).lvMax);
    }

    [Theory]
    [InlineData(Zone.Meadow, "Rei Gosma")]                  // giant made from a table index
    [InlineData(Zone.Ruins, "Cavaleiro do Trovão Caído")]   // giant made from a monster's name
    public void RegionAndDungeonBossesOfAZone(Zone z, string name)
    {
        var giant = MonsterDefs.Get(MonsterDefs.RegionBoss(z));
        Assert.True(giant.giant && giant.boss && giant.zone == z);
        Assert.Equal(name, giant.name);
        var db = MonsterDefs.Get(MonsterDefs.DungeonBoss(z));
        // The dungeon copy is a raid monster but not a boss, and keeps the giant's name.
        Assert.True(db.dungeonBoss && db.raid && !db.boss);
        Assert.Equal(name, db.name);
    }

    [Fact]
    public void DungeonEliteOfPlainMonsterOnly()
    {
        // Index 0 of the forest pool is a plain monster, the only kind DungeonElite converts.
        int wolf = MonsterDefs.ForZone(Zone.Forest)[0].id;
        var e = MonsterDefs.Get(MonsterDefs.DungeonElite(wolf));
        Assert.True(e.dungeonElite && e.raid);
        Assert.Equal(MonsterDefs.Get(wolf).name + " Elite", e.name);
        // Given the boss id, DungeonElite returns the same id instead of making an elite.
        Assert.Equal(MonsterDefs.BossId, MonsterDefs.DungeonElite(MonsterDefs.BossId));
    }
}
