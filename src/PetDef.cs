using UnityEngine;

namespace SelvaNex
{
    // One entry of Companions.Pets: its name, price and the colours of its rig.
    public class PetDef
    {
        public string name;
        public PetKind kind;
        public Color body, body2, belly, detail, eye;
        public int price;
        public int variant;          // picks the breed within its kind
        public float size = 1f;      // scale of the whole rig
    }
}
