/*
 * Holds one match's settings, with mode deciding team size, second local player and online play,
 * plus the per-fighter tally for results.
 */
using UnityEngine;
namespace SelvaNex
{
    public class MatchConfig
    {
        public MatchMode mode;
        public int p1Weapon;
        public int p2Weapon = 1;
        public int botDifficulty = 1;
        public int roundsToWin = 2;
        /// <summary>
        /// Only the three 2v2 modes give 2; every other mode gives 1.
        /// </summary>
        public int TeamSize => mode == MatchMode.Team2v2Bot || mode == MatchMode.Team2v2Local
                            || mode == MatchMode.Online2v2 ? 2 : 1;
        public bool HasP2 => mode == MatchMode.Duel1v1Local || mode == MatchMode.Team2v2Local;
        public bool IsOnline => mode == MatchMode.Online1v1 || mode == MatchMode.Online2v2;
    }
    public class FighterResult
    {
        public string name;
        public int team;
        public bool human;
        public int humanIndex;
        public int weaponId;
        public float damage;
        public int kills;
        /// <summary>
        /// Defaults to -1.
        /// </summary>
        public long owner = -1;
    }
}
