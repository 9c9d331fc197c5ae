using UnityEngine;

namespace SelvaNex
{
    public class WarpPop : MonoBehaviour
    {
    }
}
