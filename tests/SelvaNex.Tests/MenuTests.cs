using System.Linq;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class MenuTests : System.IDisposable
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    readonly WorldFixture fx;
    public MenuTests(WorldFixture fx) { this.fx = fx; }
    public void Dispose() { WorldMode.I = null; }

    static void Set(WorldMode w, string name, object v) => typeof(WorldMode).GetField(name, Any).SetValue(w, v);
    static bool Get(WorldMode w, string name) => (bool)typeof(WorldMode).GetField(name, Any).GetValue(w);

    static void Click(string text)
    {
        var hit = Device.Texts.LastOrDefault(t => t.text == text);
        Assert.True(hit.text != null, "nothing drawn with: " + text);
        Device.Click(hit.rect.center);
        EngineLoop.Frame();
    }

    // A world with its player, seen through a camera, the pause menu open.
    (WorldMode, Fighter) World()
    {
        EngineLoop.Clear();
        WorldSave.Unload();
        var w = new GameObject("wm").AddComponent<WorldMode>();
        var f = new GameObject("p").AddComponent<Fighter>();
        f.Init("p", 0, Color.white, CharacterLook.Random(), 0, null, false, true);
        Set(w, "player", f);
        Set(w, "cam", new GameObject("cam").AddComponent<Camera>());
        Set(w, "gen", fx.Use(0));
        Set(w, "menuOpen", true);
        WorldMode.I = w;
        w.running = true;
        return (w, f);
    }

    // Over the pause menu the options' "-" lowers the music (not "Controles" beneath) and
    // "FECHAR" closes the options, the menu and the world staying.
    [Fact]
    public void OptionsTakeTheClicksOverThePauseMenu()
    {
        var (w, _) = World();
        EngineLoop.Frame();
        Click("Opções");
        Assert.True(Options.Open);
        float music = Sfx.musicVolume;
        Click("-");
        Assert.True(Sfx.musicVolume < music);
        Assert.False(Get(w, "showControls"));
        Click("FECHAR");
        Assert.False(Options.Open);
        Assert.True(Get(w, "menuOpen"));
        Assert.Same(w, WorldMode.I);
    }

    // The keyboard does not walk the player while the menu is open, and does once it is closed.
    [Fact]
    public void TheMenuHoldsThePlayerStill()
    {
        var (w, f) = World();
        Device.Hold(KeyCode.W, 2);
        EngineLoop.Frame();
        var brain = new KeyboardBrain();
        Assert.Equal(Vector3.zero, brain.Tick(f).move);
        Set(w, "menuOpen", false);
        Assert.NotEqual(Vector3.zero, brain.Tick(f).move);
    }

    // The controls screen draws each key the game reads, once.
    [Fact]
    public void TheControlsListEachKeyOnce()
    {
        var (w, _) = World();
        EngineLoop.Frame();
        Click("Controles");
        var all = (string[])typeof(WorldMode).GetField("ControlKeys", Any).GetValue(null);
        var keys = all.Where((_, i) => i % 2 == 0).ToList();
        Assert.Equal(keys.Count, keys.Distinct().Count());
        Assert.Subset(keys.ToHashSet(), new[] { "Q / E", "R", "Shift", "B", "1-4", "P", "- / X", "G", "PgUp / PgDn", "F1 / F2", "T" }.ToHashSet());
        Assert.Subset(Device.Texts.Select(t => t.text).ToHashSet(), keys.ToHashSet());
    }
}
