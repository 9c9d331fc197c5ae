namespace SelvaNex
{
    /// <summary>The arena's match modes.</summary>
    public enum MatchMode
    {
        Duel1v1Local,
        Team2v2Bot,
        Team2v2Local,
        Online1v1,
        Online2v2,
    }
}
