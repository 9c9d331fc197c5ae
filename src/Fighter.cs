using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A fighter in the world or the arena: health, team, movement, weapon, hits and states,
    /// driven each frame by its brain.
    /// </summary>
    public partial class Fighter : MonoBehaviour
    {
        public enum BuffStat { Damage, Defense, Haste, Move, Crit, Lifesteal, Cdr, Skill, Exp, Luck }
    }
}
