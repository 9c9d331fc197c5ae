using System.Linq;
using System.Reflection;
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

    static WorldMode RunUntilLoaded()
    {
        for (int i = 0; i < 30 * 240 && (WorldMode.I == null || !WorldMode.I.running); i++) EngineLoop.Frame();
        Assert.True(WorldMode.I != null && WorldMode.I.running, "the world did not load");
        Frames(2);
        return WorldMode.I;
    }

    // The game's own start: the title menu, a new character in a free slot, the world loading
    // with the player in it; its pause menu leads back to the title.
    [Fact]
    public void TheStartReachesTheTitleAndAWorldLoads()
    {
        EngineLoop.Start(typeof(WorldMode).Assembly);
        Frames(2);
        Click("Jogar");
        string free = Device.Texts.Select(t => t.text).FirstOrDefault(t => t.StartsWith("Novo personagem"));
        Assert.NotNull(free);
        Click(free);
        Device.Type("Aria");
        Frames(1);
        Click("Criar");
        Frames(1);
        Assert.Contains(Device.Texts, t => t.text == "MIDGARD");
        WorldMode w = RunUntilLoaded();
        Assert.NotNull(w.player);
        Assert.Equal("Aria", WorldSave.Current.charName);
        Assert.Contains(w.fighters, f => f == w.player);
        Device.Hold(KeyCode.Escape, 1);
        Frames(2);
        if (!Device.Texts.Any(t => t.text == "Voltar ao título")) Click("Menu (Esc)");
        Click("Voltar ao título");
        Frames(2);
        Assert.Null(WorldMode.I);
        Assert.Contains(Device.Texts, t => t.text.StartsWith("Aria"));
    }

    // Which realm a save re-enters: Valhar's shrines are numbered from 64 up.
    [Theory]
    [InlineData(-1, 0)]
    [InlineData(0, 0)]
    [InlineData(63, 0)]
    [InlineData(64, 1)]
    [InlineData(80, 1)]
    public void TheLastShrineGivesTheRealm(int lastShrine, int realm)
    {
        Assert.Equal(realm, WorldMode.RealmOfSave(lastShrine));
    }

    // Sailing to the world's edge offers the other realm; accepting it clears the realm and
    // enters the other one at its port, and the save then re-enters there.
    [Fact]
    public void SailingOffTheEdgeTravelsToTheOtherRealm()
    {
        if (Camera.main == null) new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
        var w = new GameObject("Mundo").AddComponent<WorldMode>();
        WorldSave.Slot = 3;
        WorldSave.Current.lastShrine = -1;
        w.Begin();
        RunUntilLoaded();
        Assert.Equal(0, w.gen.realm);
        Assert.True(w.inSky);
        w.onBoat = true;
        typeof(WorldMode).GetMethod("UpdateWaterGuard", Any).Invoke(w, new object[] { new Vector3(WorldGen.Half - 10f, 0f, 0f) });
        Frames(1);
        Click("Navegar para Terras de Valhar");
        var old = w.gen;
        RunUntilLoaded();
        Assert.NotSame(old, w.gen);
        Assert.Equal(1, w.gen.realm);
        Assert.False(w.onBoat);
        Assert.True((w.player.transform.position - w.gen.docks[0].land).magnitude < 30f);
        Assert.Equal(1, WorldMode.RealmOfSave(WorldSave.Current.lastShrine));
    }
}
