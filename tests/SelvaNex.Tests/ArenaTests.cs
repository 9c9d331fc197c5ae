using System.Linq;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class ArenaTests
{
    static void Click(string text)
    {
        var hit = Device.Texts.LastOrDefault(t => t.text == text);
        Assert.True(hit.text != null, "nothing drawn with: " + text);
        Device.Click(hit.rect.center);
        EngineLoop.Frame();
    }

    // The portal's menu starts a 2x2 against bots; rounds go on until a team has won two, the
    // player's result is awarded to the profile and shown, and "Voltar" ends the match.
    [Fact]
    public void ABotMatchRunsToItsEndAndAwardsThePlayer()
    {
        // The arena runs with no world (the portal leaves it first); other tests leave theirs.
        EngineLoop.Clear();
        var prof = Profile.Current;
        int played = prof.wins + prof.losses;
        bool back = false;
        ArenaMenu.Open(() => back = true);
        EngineLoop.Frame();
        Click("2x2 contra bots");
        Click("Lutar");
        var mm = MatchManager.I;
        Assert.Equal(4, mm.fighters.Count);
        Assert.Equal(2, mm.fighters.Count(f => f.team == 1));
        for (int i = 0; i < 30 * 300 && mm.reward == null; i++) EngineLoop.Frame();

        Assert.NotNull(mm.reward);
        Assert.Contains(2, mm.score);
        Assert.True(mm.round >= 2);
        var me = mm.results[0];
        Assert.Equal(mm.score[0] == 2, mm.reward.won);
        Assert.Equal((mm.reward.won ? 100 : 40) + Mathf.RoundToInt(me.damage * 0.4f) + me.kills * 25, mm.reward.xp);
        Assert.Equal(played + 1, prof.wins + prof.losses);
        Assert.True(mm.results.Where(r => r.team == (mm.reward.won ? 1 : 2)).Sum(r => r.kills) >= 4);
        EngineLoop.Frame();
        Assert.Contains(Device.Texts, t => t.text == "+" + mm.reward.xp + " XP");
        Click("Voltar");
        EngineLoop.Frame();
        Assert.True(back);
        Assert.Null(MatchManager.I);
        Assert.False(NetSync.Online);
    }

    // "Duelo 1x1 local": player 2 picks its weapon in the menu and wins on its own keys while
    // player 1 stands idle; the results credit both humans.
    [Fact]
    public void PlayerTwoWinsALocalDuelOnItsOwnKeys()
    {
        EngineLoop.Clear();
        ArenaMenu.Open(null);
        EngineLoop.Frame();
        Click("Duelo 1x1 local");
        Click(">");
        Click("Lutar");
        var mm = MatchManager.I;
        Fighter p1 = mm.fighters[0], p2 = mm.fighters[1];
        Assert.Equal(2, p2.weaponId);
        // Untouched, its keys leave player 2 where it stands (a bot would walk up).
        var spawn = p2.transform.position;
        for (int i = 0; i < 15; i++) EngineLoop.Frame();
        Assert.Equal(spawn, p2.transform.position);
        for (int i = 0; i < 30 * 120 && mm.reward == null; i++)
        {
            bool near = (p1.transform.position - p2.transform.position).magnitude < 2f;
            Device.Hold(near ? KeyCode.RightControl : KeyCode.LeftArrow, 1);
            EngineLoop.Frame();
        }
        Assert.NotNull(mm.reward);
        Assert.Equal(2, mm.score[1]);
        Assert.Equal(new[] { (true, 0), (true, 1) }, mm.results.Select(r => (r.human, r.humanIndex)));
        UnityEngine.Object.Destroy(mm.gameObject);
    }

    // The arena opens again with the weapon the player fought with last, under the character's name.
    [Fact]
    public void TheArenaRemembersTheWeaponAndNamesTheCharacter()
    {
        EngineLoop.Clear();
        WorldSave.Unload();
        WorldSave.Current.charName = "Aria";
        ArenaMenu.Open(null);
        EngineLoop.Frame();
        Click("<");
        Click("Lutar");
        var p1 = MatchManager.I.fighters[0];
        Assert.Equal("Aria", p1.displayName);
        UnityEngine.Object.Destroy(MatchManager.I.gameObject);
        Profile.Unload();
        ArenaMenu.Open(null);
        EngineLoop.Frame();
        Assert.Contains(Device.Texts, t => t.text == "Aria");
        Assert.Contains(Device.Texts, t => t.text.StartsWith(WeaponRegistry.Names[p1.weaponId] + "  (maestria"));
    }
}
