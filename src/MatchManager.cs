using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>The running arena match: its fighters, while one is on.</summary>
    public class MatchManager : MonoBehaviour
    {
        public static MatchManager I;
        public MatchConfig config;
        public readonly List<Fighter> fighters = new List<Fighter>();

        void Awake() { I = this; }
        void OnDestroy() { if (I == this) I = null; }
    }
}
