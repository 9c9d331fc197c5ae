using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class SkyTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    static object Get(object self, string name) =>
        typeof(WorldMode).GetField(name, Any)?.GetValue(self) ?? typeof(WorldMode).GetProperty(name, Any).GetValue(self);

    // Each house project, built by BuildHouse from its HouseSize, stays inside a lot's build
    // area (±9.7 m, WorldMode.UpdateBuild), and a bigger house costs more.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void HousesFitTheLotAndBiggerCostsMore(int type)
    {
        var w = new GameObject("w").AddComponent<WorldMode>();
        var p = new GameObject("casa").transform;
        var boxes = new List<WorldGen.Box>();
        typeof(WorldMode).GetField("buildRec", Any).SetValue(w, new Dictionary<Transform, List<WorldGen.Box>> { [p] = boxes });
        typeof(WorldMode).GetMethod("BuildHouse", Any).Invoke(w, new object[] { p, type });
        Assert.NotEmpty(boxes);
        foreach (var b in boxes)
        {
            Assert.InRange(b.min.x, -9.7f, 9.7f); Assert.InRange(b.max.x, -9.7f, 9.7f);
            Assert.InRange(b.min.z, -9.7f, 9.7f); Assert.InRange(b.max.z, -9.7f, 9.7f);
        }
        var size = (Vector2[])Get(null, "HouseSize");
        var price = (int[])Get(null, "HousePrice");
        Assert.Equal(3, ((string[])Get(null, "HouseNames")).Length);
        if (type == 0) return;
        Assert.True(size[type].x * size[type].y > size[type - 1].x * size[type - 1].y);
        Assert.True(price[type] > price[type - 1]);
    }

    // The sky lots (ReserveSkyLots) stand on each of the four rings; each ring's limit counts its
    // own lots, so the 300 m ring gets its twelve after the inner ring has its own.
    [Fact]
    public void SkyLotsStandOnEveryRing()
    {
        var w = new GameObject("w").AddComponent<WorldMode>();
        typeof(WorldMode).GetMethod("ReserveSkyLots", Any).Invoke(w, null);
        var rings = ((List<Vector3>)Get(w, "skyLots")).GroupBy(p => Mathf.RoundToInt(new Vector2(p.x, p.z).magnitude)).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(new[] { 165, 222, 300, 340 }, rings.Keys.OrderBy(r => r));
        Assert.Equal(12, rings[165]);
        Assert.Equal(12, rings[300]);
    }

    // A walking citizen on the sky city's path graph (BuildSkyNav) only ever steps from a node
    // to one of its neighbours, and turns back only at a dead end.
    [Fact]
    public void CitizensWalkTheSkyPaths()
    {
        var w = new GameObject("w").AddComponent<WorldMode>();
        typeof(WorldMode).GetMethod("BuildSkyNav", Any).Invoke(w, null);
        var nodes = (List<Vector3>)Get(w, "navNodes");
        var edges = (List<int>[])Get(w, "navEdges");
        var c = new GameObject("cit").AddComponent<Citizen>();
        c.nodes = nodes; c.edges = edges; c.cur = 0; c.speed = 4f;
        c.transform.position = nodes[0];
        UnityEngine.Random.InitState(7);
        int prev = -1, steps = 0;
        for (int i = 0; i < 20000 && steps < 40; i++)
        {
            int from = c.cur;
            c.Walk(0.1f);
            if (c.cur == from) continue;
            Assert.Contains(c.cur, edges[from]);
            Assert.True(c.cur != prev || edges[from].Count == 1);
            Assert.Equal(nodes[c.cur].x, c.transform.position.x, 3);
            Assert.Equal(nodes[c.cur].z, c.transform.position.z, 3);
            prev = from; steps++;
        }
        Assert.Equal(40, steps);
    }

    // Choosing the next node: never back where it came from, unless that is the only way;
    // a node without edges leaves the citizen standing.
    [Theory]
    [InlineData(1, 0, 0.99f, 2)]
    [InlineData(1, 2, 0.0f, 0)]
    [InlineData(2, 1, 0.5f, 1)]
    [InlineData(3, -1, 0.5f, -1)]
    public void NextNodeRules(int cur, int prev, float roll, int expect)
    {
        var edges = new[] { new List<int> { 1 }, new List<int> { 0, 2 }, new List<int> { 1 }, new List<int>() };
        Assert.Equal(expect, Citizen.PickNext(edges, cur, prev, roll));
    }
}
