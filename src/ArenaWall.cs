using UnityEngine;

namespace SelvaNex
{
    public class ArenaWall : MonoBehaviour
    {
    }
}
