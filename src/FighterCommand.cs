using UnityEngine;

namespace SelvaNex
{
    /// <summary>What a brain asks its fighter to do this frame.</summary>
    public struct FighterCommand
    {
        public Vector3 move, aim;
        public bool basic, skill1, skill2, ult, dodge, jump;
    }
}
