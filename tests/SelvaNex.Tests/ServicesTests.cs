/*
 * Checks that effect and sound calls are queued as bytes in NetSync and can be replayed, that
 * local scopes keep calls out of the queue, and two layout and effect helpers. Record resets
 * NetSync, marks the game as an online host, runs the action and takes whatever it queued. The
 * replay test compares two byte streams. The first is re-recorded while WorldMode.ReplayWorldFx
 * plays back a captured stream. The second is recorded from direct calls that should match it.
 */
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

// NetSync's queue is static: tests that record effects run one at a time.
[Collection("NetSync")]
public class ServicesTests
{
    /// <summary>
    /// The second Reset in finally clears the queue and flags even when the action throws, so
    /// nothing leaks into the next test.
    /// </summary>
    static byte[] Record(System.Action a)
    {
        NetSync.Reset();
        NetSync.Online = true; NetSync.IsHost = true;
        try { a(); return NetSync.TakeEvents(); }
        finally { NetSync.Reset(); }
    }

    /// <summary>
    /// Both sides of the replay comparison call this, so a change to an effect's argument encoding
    /// or order shows up as a byte mismatch.
    /// </summary>
    static void Shared()
    {
        var c = new Color(1f, 0.5f, 0.25f, 1f);
        var p = new Vector3(1f, 2f, 3f);
        Fx.Burst(p, c, 5, 3f, 0.1f, 0.6f);
        Fx.Burst(p, c, 4, 2f, 0.1f, 0.5f, -1f, 0.6f, Color.white);
        Fx.Sparks(p, Vector3.up, c, 6, 9f, 0.5f, 0.3f);
        Fx.SlashArc(p, Vector3.forward, 2.5f, 120f, c, 0.3f, true, 0.4f, 15f);
        Fx.Ring(p, 0.5f, c, 24, 6f);
        Fx.Pillar(p, c, 10f, 1.5f, 0.8f);
        Fx.Lightning(p + Vector3.up * 20f, p, c, 0.5f, 8, 0.3f);
        Fx.Mote(p, Vector3.up, c, Color.white, 0.1f, 1f, 0.5f);
        Fx.ArcanaCard(p, 3, 90f);
        Fx.Ground(p, 3f, c, 2f, 1);
        Fx.Angel(p, 4f, 1.5f);
        Fx.Warp(p, c, true);
        Fx.Impact(p, Vector3.back, c, 1.2f, 2);
        Fx.Spell(4, p, 2f, 1f, c);
    }

    [Fact]
    public void RecordedEffectsReplayOnOtherPlayersAsTheyWereMade()
    {
        float vol = 0.5f;
        byte[] sent = Record(() =>
        {
            // the local-only feedback travels too, and the replay must read past it
            Fx.Banner("TÍTULO", "sub", Color.white, 2f);
            Fx.Text("+10 ouro", Vector3.zero, Color.white, 1f, 1f);
            Fx.Shake(0.5f, 0.3f);
            Fx.Flash(Color.white, 0.4f);
            Fx.SlowMo(1f);
            Fx.Afterimage(null, Color.white, 0.35f, 0.8f, 0.7f);
            Sfx.Play(Snd.Coin, vol, 1.2f, 0.06f);
            Shared();
        });
        var replay = typeof(WorldMode).GetMethod("ReplayWorldFx", BindingFlags.NonPublic | BindingFlags.Static);
        // replaying while recording records again exactly what the replay shows (sounds at 80% at distance 0)
        byte[] replayed = Record(() => replay.Invoke(null, new object[] { 7u, sent, 0f }));
        // The expected stream has no banner, text, shake, flash, slow-motion or afterimage events,
        // so the replay must read past those without recording them again. The sound volume here
        // is 0.5 × 1 × 0.8 = 0.4.
        byte[] expected = Record(() => { Sfx.Play(Snd.Coin, vol * 1f * 0.8f, 1.2f, 0.06f); Shared(); });
        Assert.Equal(expected, replayed);
    }

    [Fact]
    public void OnlyRecordingOutsideLocalScopesQueuesEvents()
    {
        NetSync.Reset();
        // An empty queue yields null, not an empty array.
        Assert.Null(NetSync.TakeEvents());
        using (NetSync.Local()) Fx.Mote(Vector3.zero, Vector3.up, Color.white, Color.white, 0.1f, 1f, 0f);
        Assert.Null(NetSync.TakeEvents());

        // in the world, only what SupportFx.Recorded wraps is shared
        NetSync.WorldOn = true;
        try
        {
            Fx.Pillar(Vector3.zero, Color.white, 5f, 1f, 1f);
            Assert.Null(NetSync.TakeEvents());
            SupportFx.Recorded(() =>
            {
                // Nested Local scopes still suppress recording inside Recorded; only the next,
                // unscoped Pillar is queued.
                using (NetSync.Local()) using (NetSync.Local()) Fx.Pillar(Vector3.zero, Color.white, 5f, 1f, 1f);
                Fx.Pillar(Vector3.zero, Color.white, 5f, 1f, 1f);
            });
            byte[] ev = NetSync.TakeEvents();
            Assert.Equal((byte)EvOp.Pillar, ev[0]);
            // One opcode byte plus three, four and three 4-byte floats (position, colour, three
            // parameters) makes 41 bytes, so exactly one Pillar event was queued.
            Assert.Equal(1 + 12 + 16 + 12, ev.Length);
            Assert.Null(NetSync.TakeEvents());
        }
        finally { NetSync.WorldOn = false; NetSync.Reset(); }
    }

    [Theory]
    [InlineData("Curto", 20, 20)]
    [InlineData("Um nome de guilda bem comprido", 20, 13)]
    [InlineData("Um texto longo demais para caber em qualquer lugar", 20, 10)]
    public void TextFitShrinksTheFontUntilTheTextFits(string text, int size, int expected)
    {
        // TextFit returns the font size it settled on in a 200×30 rect: a short text keeps 20,
        // while longer ones drop to 13 or 10.
        Assert.Equal(expected, Gui.TextFit(new Rect(0, 0, 200, 30), text, size, Color.white));
    }

    [Fact]
    public void SupportRippleWavesReachTheirRadiusAtTheEndOfTheirLife()
    {
        // SupportFx.Ripples picks each wave's start speed for Fx.Ring's slowing growth
        float rr = 3f, d = 0.66f;
        // For rr = 3 and d = 0.66, e^(−1.65) ≈ 0.192, so g ≈ 7.5 / 0.808 ≈ 9.28.
        float g = rr * 2.5f / (1 - Mathf.Exp(-2.5f * d));
        Assert.Equal(0.3f + rr, Fx.RingRadius(0.3f, g, d), 3);
        // Halfway through its life the ring has already passed the halfway radius, because its
        // growth slows over time.
        Assert.True(Fx.RingRadius(0.3f, g, d / 2f) > 0.3f + rr / 2f);
    }
}
