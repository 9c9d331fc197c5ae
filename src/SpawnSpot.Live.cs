using System.Collections.Generic;

namespace SelvaNex
{
    // The monsters a spot has out in the world.
    public partial class SpawnSpot
    {
        public readonly List<Fighter> alive = new List<Fighter>();
    }
}
