/*
 * Checks world generation against one shared pair of generated realms, Midgard and Valhar, held by
 * WorldFixture. Every class in the "World" collection receives the same fixture. Because WorldGen
 * keeps bounds, warp and level offset in statics, each test calls Use(realm) first. Use builds a
 * throwaway WorldGen for that realm to set the statics, then returns the stored generator. The
 * tests cover repeatable generation, where sites are placed, zones through the warp, water depth,
 * spawn zones, warp round trips, chunk streaming and visibility, and map textures.
 */
using System;
using System.Linq;
using System.Threading;
using SelvaNex;
using UnityEngine;
using Xunit;

// Both realms are generated once and shared; WorldGen keeps its bounds, warp and level offset in
// statics, so these tests run alone and each one first sets the statics for its realm.
public sealed class WorldFixture : IDisposable
{
    public readonly WorldGen Midgard, Valhar;
    /// <summary>
    /// Kept so the streaming test can count the chunk objects generated under Midgard's root.
    /// </summary>
    public readonly Transform MidgardRoot = new GameObject("Midgard").transform;
    public WorldFixture()
    {
        // Valhar is generated last, so the statics are left set for realm 1 once the constructor
        // returns.
        Midgard = new WorldGen(0); Midgard.Generate(MidgardRoot);
        Valhar = new WorldGen(1); Valhar.Generate(new GameObject("Valhar").transform);
    }
    /// <summary>
    /// The new WorldGen is discarded; only its constructor's effect on the statics matters here.
    /// </summary>
    public WorldGen Use(int realm) { new WorldGen(realm); return realm == 0 ? Midgard : Valhar; }
    /// <summary>
    /// Leaves the statics set for realm 0 when the collection finishes.
    /// </summary>
    public void Dispose() { new WorldGen(0); }
}

[CollectionDefinition("World", DisableParallelization = true)]
public class WorldCollection : ICollectionFixture<WorldFixture> { }

[Collection("World")]
public class WorldTests
{
    readonly WorldFixture fx;
    /// <summary>
    /// xUnit passes in the single fixture shared by the whole collection.
    /// </summary>
    public WorldTests(WorldFixture fx) { this.fx = fx; }

    [Fact]
    public void SameSeedBuildsTheSameWorld()
    {
        WorldGen a = fx.Use(1);
        // A second generator from the same realm seed must match the stored one field by field.
        var b = new WorldGen(1);
        b.Generate(new GameObject("again").transform);
        Assert.Equal(a.spawns.Select(s => (s.pos, s.def, s.level, s.count)), b.spawns.Select(s => (s.pos, s.def, s.level, s.count)));
        Assert.Equal(a.chests, b.chests);
        Assert.Equal(a.veins.Select(v => (v.pos, v.mat)), b.veins.Select(v => (v.pos, v.mat)));
        Assert.Equal(a.shrines, b.shrines);
        Assert.Equal(a.dungeonEntrances, b.dungeonEntrances);
        Assert.Equal(a.docks.Select(d => d.land), b.docks.Select(d => d.land));
        Assert.Equal(a.minimap.GetPixels32(), b.minimap.GetPixels32());
        // This guard keeps the equality checks above from passing on empty lists.
        Assert.True(a.spawns.Count > 1000 && a.chests.Count > 0 && a.veins.Count > 0 && a.docks.Count == 1);
    }

    [Fact]
    public void MidgardHoldsEverySite()
    {
        WorldGen g = fx.Use(0);
        Assert.Equal(5, g.docks.Count);                      // the port and one per big island
        Assert.True(g.hasRaid && g.hasHeroSword);
        Assert.Equal(Zone.Desert, g.ZoneAt(g.raidEntrance.x, g.raidEntrance.z));
        for (int i = 0; i < g.dungeonEntrances.Count; i++)
            Assert.Equal(g.dungeonZones[i], g.ZoneAt(g.dungeonEntrances[i].x, g.dungeonEntrances[i].z));
        foreach (WorldBoss b in g.worldBosses)
        {
            Assert.Equal(MonsterDefs.RegionBoss(b.zone), b.def);
            Assert.Equal(b.zone, g.ZoneAt(b.pos.x, b.pos.z));
        }
        foreach (Dock d in g.docks)
        {
            Assert.True(d == g.docks[0] ? g.IsWater(d.boat.x, d.boat.z) : g.IsDeep(d.boat.x, d.boat.z));   // the port's ship waits by its pier
            // Every dock's landing point is on dry ground.
            Assert.False(g.IsWater(d.land.x, d.land.z));
        }
        Assert.Contains(g.spawns, s => s.dragon && s.def == MonsterDefs.BossId);
    }

    // Points are given in layout space and placed through the warp.
    [Theory]
    [InlineData(0, 0f, 0f, Zone.Hub)]
    [InlineData(0, 0f, 360f, Zone.Meadow)]
    [InlineData(0, -590f, 0f, Zone.Forest)]
    [InlineData(0, 810f, 0f, Zone.Desert)]
    [InlineData(0, 0f, 810f, Zone.Ice)]
    [InlineData(0, -460f, -690f, Zone.Swamp)]
    [InlineData(0, 42f, -808f, Zone.Jungle)]
    [InlineData(0, 800f, 800f, Zone.Ocean)]
    [InlineData(0, 1500f, 320f, Zone.Volcano)]
    [InlineData(1, 0f, 0f, Zone.Ruins)]
    [InlineData(1, -1660f, 0f, Zone.Hub)]
    [InlineData(1, 1960f, 700f, Zone.Pirate)]
    public void ZonesFollowTheLayout(int realm, float lx, float lz, Zone want)
    {
        WorldGen g = fx.Use(realm);
        // The layout point is warped to world coordinates before the zone lookup.
        Vector2 w = WorldGen.ToWorld(new Vector2(lx, lz));
        Assert.Equal(want, g.ZoneAt(w.x, w.y));
    }

    [Fact]
    public void CapitalsAndLotsAreHubGround()
    {
        WorldGen g = fx.Use(1);
        // Capitals are already given in world coordinates, so no warp is applied.
        foreach (Vector2 c in WorldGen.Capitals) Assert.Equal(Zone.Hub, g.ZoneAt(c.x, c.y));
        Assert.NotEmpty(g.lots);
        foreach (Vector3 l in g.lots)
        {
            Assert.Equal(Zone.Hub, g.ZoneAt(l.x, l.z));
            Assert.False(g.IsRoadAt(l.x, l.z));
            // A point one metre inside the lot's corner is at exactly the lot's height, so the lot
            // ground is flat.
            Assert.Equal(l.y, g.Ground(l.x + WorldGen.LotHalf - 1f, l.z - WorldGen.LotHalf + 1f));
        }
        g = fx.Use(0);
        Assert.Equal(20, g.lots.Count);
        foreach (Vector3 l in g.lots) Assert.True(l.y >= 2f && g.ZoneAt(l.x, l.z) == Zone.Hub && g.DryLand(l.x, l.z));
    }

    [Theory]
    [InlineData(0, 12000f, -12000f, true, true)]    // open sea
    [InlineData(0, 20f, 20f, false, false)]         // the hub
    [InlineData(0, 30000f, 0f, true, true)]         // past the world's edge
    [InlineData(1, -2250f, 0f, true, true)]         // Valhar's outer sea
    public void WaterAndDeepWater(int realm, float x, float z, bool water, bool deep)
    {
        WorldGen g = fx.Use(realm);
        Assert.Equal(water, g.IsWater(x, z));
        Assert.Equal(deep, g.IsDeep(x, z));
        // A point counts as dry and walkable, at its floored cell, exactly when it is not water.
        Assert.Equal(!water, g.DryLand(x, z) && g.Walkable(Mathf.FloorToInt(x), Mathf.FloorToInt(z)));
    }

    [Fact]
    public void SpawnSpotsHoldMonstersOfTheirZone()
    {
        WorldGen g = fx.Use(0);
        Assert.True(g.spawns.Count > 10000);
        foreach (SpawnSpot s in g.spawns)
        {
            if (s.boss) continue;
            Assert.Equal(s.zone, MonsterDefs.Get(s.def).zone);
            Assert.True(s.count >= 1 && s.level >= 1);
        }
        // Only every 101st spot is checked against ZoneAt, which keeps this pass short over more
        // than 10,000 spots.
        for (int i = 0; i < g.spawns.Count; i += 101)
            Assert.Equal(g.spawns[i].zone, g.ZoneAt(g.spawns[i].pos.x, g.spawns[i].pos.z));
    }

    [Theory]
    [InlineData(0, 100f, 100f)]
    [InlineData(0, 1330f, 430f)]
    [InlineData(0, 20480f, 2345f)]
    [InlineData(1, 1330f, 1330f)]
    public void WarpMapsWorldRadiusToLayoutAndBack(int realm, float world, float layout)
    {
        fx.Use(realm);
        Assert.Equal(layout, WorldGen.LayoutRadius(world), 3);
        Assert.Equal(world, WorldGen.WorldRadius(layout), 2);
        // The point (0.6w, 0.8w) has world radius w, because 0.6² + 0.8² = 1. Its layout length
        // must therefore equal LayoutRadius(w).
        Vector2 p = WorldGen.ToLayout(world * 0.6f, world * 0.8f);
        Assert.Equal(layout, p.magnitude, 2);
        Vector2 back = WorldGen.ToWorld(p);
        Assert.Equal(world * 0.6f, back.x, 1);
    }

    [Fact]
    public void StreamBuildsNearChunksAndVisibilityHidesFarOnes()
    {
        WorldGen g = fx.Use(0);
        Transform root = fx.MidgardRoot;
        Vector3 p = new Vector3(600f, 0f, 600f);
        // Polls for up to about 6 s (600 × 10 ms) with at most 4 chunks per call, because nothing
        // is built until the tile is ready.
        for (int i = 0; i < 600 && Chunks(root).Length == 0; i++) { g.Stream(p, 40f, 4); Thread.Sleep(10); }
        Assert.Equal(4, Chunks(root).Length);                 // a few a call, once the tile is ready
        // A limit of 100 lets one call build every chunk within 40 m of p.
        g.Stream(p, 40f, 100);
        GameObject[] chunks = Chunks(root);
        Assert.Contains(chunks, c => c.name == "Chunk_18_18");
        Assert.All(chunks, c => Assert.True(c.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0));
        g.Stream(p, 40f, 100);
        Assert.Equal(chunks.Length, Chunks(root).Length);     // built once
        // At 200 m away, beyond the 40 m range, every chunk is hidden; back at p, every chunk
        // shows again.
        g.UpdateVisibility(p + new Vector3(200f, 0f, 0f), 40f);
        Assert.All(Chunks(root), c => Assert.False(c.activeSelf));
        g.UpdateVisibility(p, 40f);
        Assert.All(Chunks(root), c => Assert.True(c.activeSelf));
    }

    [Fact]
    public void MapsArePaintedAtTheirSizes()
    {
        WorldGen g = fx.Use(0);
        Assert.Equal(WorldGen.MapRes, g.minimap.width);
        // The centre pixel is the hub and should be greener than it is blue; the corner pixel (5,
        // 5) is sea and should be bluer than it is red.
        Color hub = g.minimap.GetPixel(WorldGen.MapRes / 2, WorldGen.MapRes / 2), sea = g.minimap.GetPixel(5, 5);
        Assert.True(hub.g > hub.b && sea.b > sea.r);
        g.UpdateLocalMap(new Vector3(5000f, 0f, 0f));
        Assert.Equal(WorldGen.LocalMapSize, g.localMap.width);
        // The local map's origin is the given position minus half the map size on both axes.
        Assert.Equal(new Vector2(5000f - WorldGen.LocalMapSize / 2, -WorldGen.LocalMapSize / 2), g.localMapOrigin);
    }

    /// <summary>
    /// Returns only the direct children of root whose names start with "Chunk_".
    /// </summary>
    static GameObject[] Chunks(Transform root) => root.Cast<Transform>().Select(t => t.gameObject).Where(o => o.name.StartsWith("Chunk_")).ToArray();
}
