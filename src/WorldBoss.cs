using UnityEngine;

namespace SelvaNex
{
    /// <summary>A zone's giant boss, standing in its ritual ring.</summary>
    public class WorldBoss
    {
        public int def;
        public int level;
        public Vector3 pos;
        public Zone zone;
    }
}
