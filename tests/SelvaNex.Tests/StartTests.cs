using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class StartTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

    static void Click(string text)
    {
        var hit = Device.Texts.LastOrDefault(t => t.text == text);
        Assert.True(hit.text != null, "nothing drawn with: " + text);
        Device.Click(hit.rect.center);
        Frames(1);
    }

    // Generation runs on a worker: frames go on, in real time, until the world is running.
    static WorldMode RunUntilLoaded()
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 120 && (WorldMode.I == null || !WorldMode.I.running)) { EngineLoop.Frame(); Thread.Sleep(2); }
        Assert.True(WorldMode.I != null && WorldMode.I.running, "the world did not load");
        Frames(2);
        return WorldMode.I;
    }

    // The game's own start: the title menu, a character (a new one in a free slot), the world
    // loading with the player in it; sailing off the world's edge offers the other realm, which
    // is entered at its port and which the save then belongs to; the pause menu leads back to
    // the title.
    [Fact]
    public void TheStartReachesTheTitleAWorldLoadsAndShipsTravelBetweenRealms()
    {
        EngineLoop.Clear();
        EngineLoop.Start(typeof(WorldMode).Assembly);
        Frames(2);
        Click("Jogar");
        // A free slot gets a new character; with every slot taken, the first one is played.
        string free = Device.Texts.Select(t => t.text).FirstOrDefault(t => t.StartsWith("Novo personagem"));
        string name = "Aria";
        if (free != null)
        {
            Click(free);
            Device.Type(name);
            Frames(1);
            Click("Criar");
        }
        else
        {
            string first = Device.Texts.Select(t => t.text).First(t => t.Contains("  -  Nível "));
            name = first.Substring(0, first.IndexOf("  -  "));
            Click(first);
        }
        Frames(1);
        Assert.Contains(Device.Texts, t => t.text == "MIDGARD" || t.text == "TERRAS DE VALHAR");
        WorldMode w = RunUntilLoaded();
        Assert.NotNull(w.player);
        Assert.Equal(name, WorldSave.Current.charName);
        Assert.Contains(w.fighters, f => f == w.player);

        int from = w.gen.realm;
        w.inSky = false;
        w.onBoat = true;
        typeof(WorldMode).GetMethod("UpdateWaterGuard", Any).Invoke(w, new object[] { new Vector3(WorldGen.Half - 10f, 0f, 0f) });
        Frames(1);
        var old = w.gen;
        Click(from == 0 ? "Navegar para Terras de Valhar" : "Navegar para Midgard");
        Frames(1);
        RunUntilLoaded();
        Assert.NotSame(old, w.gen);
        Assert.Equal(1 - from, w.gen.realm);
        Assert.False(w.onBoat);
        Assert.True((w.player.transform.position - w.gen.docks[0].land).magnitude < 30f);
        Assert.Equal(1 - from, WorldMode.RealmOfSave(WorldSave.Current.lastShrine));

        // A new character picks its starting weapon first (the pick plays for 1.5 s).
        if (Device.Texts.Any(t => t.text == "ESCOLHA SUA ARMA INICIAL"))
        {
            Click("Escolher");
            Frames(60);
        }
        Device.Hold(KeyCode.Escape, 1);
        Frames(2);
        Click("Voltar ao título");
        Frames(2);
        Assert.Null(WorldMode.I);
        Assert.Contains(Device.Texts, t => t.text.StartsWith(name + "  -  Nível"));
    }

    // Which realm a save re-enters: Valhar's shrines are numbered from 64 up.
    [Theory]
    [InlineData(-1, 0)]
    [InlineData(63, 0)]
    [InlineData(64, 1)]
    public void TheLastShrineGivesTheRealm(int lastShrine, int realm)
    {
        Assert.Equal(realm, WorldMode.RealmOfSave(lastShrine));
    }
}
