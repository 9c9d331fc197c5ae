using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A place where a pack of one monster kind appears. The world data is set by WorldGen; the
    /// live part (the fighters alive, in SpawnSpot.Live.cs) is used by the world's life cycle.
    /// </summary>
    public partial class SpawnSpot
    {
        public Vector3 pos;
        public Zone zone;
        public int def;
        public int level;
        public int count;
        public bool boss;
        public bool dragon;
        public bool active;
        public float respawnAt;
    }
}
