using UnityEngine;

namespace SelvaNex
{
    /// <summary>A pier: where the walk ends on land, where the boat waits, and the boat's heading.</summary>
    public class Dock
    {
        public string name;
        public Vector3 land;
        public Vector3 boat;
        public float yaw;
    }
}
