using UnityEngine;

namespace SelvaNex
{
    /// <summary>A place to sit (bench, stand, tavern stool): where, facing, how high the body rests.</summary>
    public class Seat
    {
        public Vector3 pos;
        public float yaw;
        // raises the sitting pose above the seat's point (stands)
        public float height;
        public string label;
        // a citizen sits here
        public bool taken;
    }
}
