namespace SelvaNex
{
    /// <summary>O que uma partida da arena rendeu: XP e níveis antes/depois.</summary>
    public class MatchReward
    {
        public bool won;
        public int xp;
        public int oldLevel, newLevel;
        public int oldMastery, newMastery;
    }
}
