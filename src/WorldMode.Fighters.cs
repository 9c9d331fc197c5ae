using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>True while the open world runs: its fighters, ground and deaths are the ones in play.</summary>
        public static bool Active => I != null && I.running;
    }
}
