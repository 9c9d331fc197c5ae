using UnityEngine;

namespace SelvaNex
{
    public class BlackHole : MonoBehaviour
    {
    }
}
