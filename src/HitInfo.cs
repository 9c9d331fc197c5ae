/*
 * The attacker, damage, stun, launch, knockback, effect colour and hit kind of one hit, passed
 * together.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>One hit handed to Fighter.TakeHit.</summary>
    public struct HitInfo
    {
        public Fighter attacker;
        public float damage, stun, launch;
        public Vector3 knockback;
        public Color fxColor;
        public bool heavy, ultimate;
    }
}
