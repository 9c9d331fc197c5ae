using UnityEngine;

namespace SelvaNex
{
    /// <summary>An ore vein of the world: its place, its material id and its zone.</summary>
    public class Vein
    {
        public Vector3 pos;
        public int mat;
        public Zone zone;
    }
}
