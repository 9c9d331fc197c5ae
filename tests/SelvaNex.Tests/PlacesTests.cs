using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

// Places of Midgard the player reaches: the sea bosses, Porto do Sol's ship, the ship keys and
// the hat seller, each through the game's own calls on the generated world.
[Collection("World")]
public class PlacesTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly WorldFixture fx;
    public PlacesTests(WorldFixture fx) { this.fx = fx; }

    static object Call(WorldMode w, string name, params object[] args) => typeof(WorldMode).GetMethod(name, Any).Invoke(w, args);
    static object Get(WorldMode w, string name) => typeof(WorldMode).GetField(name, Any).GetValue(w);

    // A Midgard world with the player at p; the save owns the ships asked for.
    WorldMode At(Vector3 p, bool boat, bool galleon)
    {
        WorldSave.Unload();
        var s = WorldSave.Current;
        s.hasBoat = boat; s.hasGalleon = galleon; s.shipType = galleon ? 1 : 0; s.gold = 150;
        var w = new GameObject("wm").AddComponent<WorldMode>();
        w.gen = fx.Use(0);
        w.player = new GameObject("p").AddComponent<Fighter>();
        w.player.Init("p", 0, Color.white, CharacterLook.Random(), 0, null, false, true);
        w.player.transform.position = p;
        w.player.frozen = true;     // frames outside a running world would move it into the arena
        return w;
    }

    static Interactable Nearest(WorldMode w, Vector3 p) { Call(w, "UpdateInteract", p); return (Interactable)Get(w, "nearest"); }

    // Picks the open dialog's button with that label.
    static void Choose(WorldMode w, string label)
    {
        var dialog = Get(w, "dialog");
        var buttons = (List<KeyValuePair<string, Action>>)dialog.GetType().GetField("buttons").GetValue(dialog);
        buttons.First(b => b.Key == label).Value();
    }

    // Aboard the galleon at the Kraken's spot, out in the deep water Midgard has, the
    // "Desafiar" prompt is near and raises the boss.
    [Fact]
    public void AGalleonAtTheKrakensSpotChallengesIt()
    {
        var w = At(Vector3.zero, true, true);
        Call(w, "UpdateSeaBosses", 0f);
        Vector3 spot = ((Vector3[])Get(w, "seaSpot"))[0];
        Assert.True(w.gen.IsDeep(spot.x, spot.z));
        w.onBoat = true;
        w.player.transform.position = spot;
        Call(w, "UpdateSeaBosses", 0f);
        var it = Nearest(w, spot);
        Assert.Equal("Desafiar " + MonsterDefs.Get(MonsterDefs.KrakenId).name, it.prompt);
        it.use();
        Assert.Contains(w.fighters, f => f.monsterDef != null && f.monsterDef.id == MonsterDefs.KrakenId);
    }

    // A sailboat bought from Capitã Mara waits at Porto do Sol's pier, a short walk from the
    // land end, on the water.
    [Fact]
    public void TheShipBoughtAtPortoDoSolWaitsAtItsPier()
    {
        var w = At(Vector3.zero, false, false);
        Dock port = w.gen.docks[0];
        Assert.InRange((new Vector2(port.land.x, port.land.z) - WorldGen.PortPos).magnitude, 0f, 20f);   // the port stands on the coast
        w.player.transform.position = port.land;
        Call(w, "BuildLowerRealmLife");
        ((List<Interactable>)Get(w, "interactables")).First(i => i.prompt.StartsWith("Falar com Capitã Mara")).use();
        Choose(w, "Comprar veleiro (150)");
        var boat = (Transform)Get(w, "boat");
        Assert.True(WorldSave.Current.hasBoat && boat.gameObject.activeSelf);
        Assert.True(w.gen.IsWater(boat.position.x, boat.position.z));
        Assert.InRange(Combat.Flat(boat.position - port.land).magnitude, 0f, 100f);
    }

    // On the shore, F1 calls the sailboat and F2 the galleon to the water beside the player;
    // inland neither comes.
    [Fact]
    public void F1AndF2CallTheShipsNearTheSea()
    {
        var w = At(new Vector3(0f, 2f, -200f), true, true);
        WorldSave.Current.shipType = 1;
        Call(w, "BuildBoat");
        Vector3 before = ((Transform)Get(w, "boat")).position;
        Press(w, KeyCode.F1);
        Assert.Equal("Galeao", ((Transform)Get(w, "boat")).name);
        Assert.Equal(before, ((Transform)Get(w, "boat")).position);

        Dock port = w.gen.docks[0];
        Vector3 shore = port.land + (port.boat - port.land).normalized * 60f;
        Assert.False(w.gen.IsWater(shore.x, shore.z));
        w.player.transform.position = shore;
        foreach (var (key, name) in new[] { (KeyCode.F1, "Veleiro"), (KeyCode.F2, "Galeao") })
        {
            Press(w, key);
            var boat = (Transform)Get(w, "boat");
            Assert.Equal(name, boat.name);
            Assert.True(w.gen.IsWater(boat.position.x, boat.position.z));
            Assert.InRange(Combat.Flat(boat.position - shore).magnitude, 0f, 60f);
        }
    }

    static void Press(WorldMode w, KeyCode k)
    {
        EngineLoop.Frame();     // a key goes down only after a frame without it
        Device.Hold(k, 1);
        EngineLoop.Frame();
        Call(w, "HandleInput");
    }

    // Chapeleira Mimi stands in her shop in the sky city: by the hat stand her prompt is the
    // nearest, and talking to her opens the hat shop.
    [Fact]
    public void MimiIsReachedInHerSkyShop()
    {
        var p = new Vector3(47f, WorldGen.SkyY, -10.5f);
        var w = At(p, false, false);
        w.inSky = true;
        Call(w, "BuildHatShopNpc");
        Nearest(w, p).use();
        Choose(w, "Ver os chapéus");
        Assert.True((bool)Get(w, "hatShop"));
    }
}
