using UnityEngine;

namespace SelvaNex
{
    // One entry of Companions.Mounts: what the stable shows and how the mount rides.
    public class MountDef
    {
        public string name;
        public string desc;
        public Color body, body2, detail;
        public Color wing, glow;     // flying mounts only
        public float speed;          // move speed multiplier while riding
        public float taken = 1f;     // damage taken multiplier while riding
        public float seat;           // rider height above the mount's root
        public int variant;          // picks the rig in Companions.BuildMount
        public bool fly;
        public int price;
    }
}
