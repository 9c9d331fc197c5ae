using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A spot in the world that the player can use when near it (E).</summary>
    public class Interactable
    {
        public Vector3 pos;
        public float radius = 3f;
        public string prompt;
        public Action use;
        // null: always available
        public Func<bool> available;
        // usable from the boat deck too
        public bool boatUse;
    }
}
