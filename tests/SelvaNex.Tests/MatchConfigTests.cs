/*
 * Checks that setting only the mode fixes MatchConfig's team size, second local player and online
 * flag, for each listed mode.
 */
using SelvaNex;
using Xunit;

public class MatchConfigTests
{
    [Theory]
    [InlineData(MatchMode.Duel1v1Local, 1, true, false)]
    [InlineData(MatchMode.Team2v2Bot, 2, false, false)]
    [InlineData(MatchMode.Team2v2Local, 2, true, false)]
    [InlineData(MatchMode.Online1v1, 1, false, true)]
    [InlineData(MatchMode.Online2v2, 2, false, true)]
    public void ModeSetsTeamSizeSecondPlayerAndOnline(MatchMode mode, int teamSize, bool p2, bool online)
    {
        var c = new MatchConfig { mode = mode };
        // Team size is 1 for the 1x1 modes and 2 for the 2x2 ones.
        Assert.Equal(teamSize, c.TeamSize);
        Assert.Equal(p2, c.HasP2);
        Assert.Equal(online, c.IsOnline);
    }
}
