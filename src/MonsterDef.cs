using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// One entry of the monster catalogue (MonsterDefs). Fields left out by an entry keep the
    /// defaults below: a plain melee monster of one, with no special and no tint.
    /// </summary>
    public class MonsterDef
    {
        public int id;                      // index in MonsterDefs.All
        public string name;
        public int drop;                    // craft material it drops
        public Zone zone;
        public int lvMin, lvMax;
        public MModel model;
        // White is no tint: the model keeps its own colours; fx is the glow, banner and pillar colour.
        public Color color = Color.white, color2 = Color.white, fx = Color.white;
        public float hp, dmg, speed, range;
        public float aggro = 11f;           // distance at which it picks a target
        public float leash = 30f;           // distance from home at which it gives up and returns
        public MAttack basic;
        public MSpecial special, special2;
        public float specialCd, special2Cd;
        public float scale = 1f, radius = 0.5f, knockResist;
        public float xpMult = 1f;
        public int packMin = 1, packMax = 1;
        public float attackRate = 1.5f;     // seconds between basic attacks
        public float projSpeed = 14f;       // for its shots, spores and volleys
        public bool boss, giant, elite, raid, abyss, sea, dummy, dungeonBoss, dungeonElite;
        public string set;                  // equipment set it belongs to ("dragon")
    }
}
