using UnityEngine;

namespace SelvaNex
{
    /// <summary>Marks a collider as an arena wall that stops fighters' movement (Combat.ClampToArena).</summary>
    public class ArenaWall : MonoBehaviour
    {
    }
}
