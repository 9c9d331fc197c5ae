using System;

namespace SelvaNex
{
    /// <summary>The ground and the edges where fighters stand: the world's ground while it runs.</summary>
    public static class GameBounds
    {
        /// <summary>Half the side of the square arena.</summary>
        public static float Half = 22f;

        /// <summary>Ground height at (x, z): the open world's (dungeon floor, sky or terrain), else none.</summary>
        public static Func<float, float, float> GroundAt => WorldMode.Active ? WorldMode.I.GroundHere : null;
    }
}
