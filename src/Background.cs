using UnityEngine;

namespace SelvaNex
{
    public class Background : MonoBehaviour
    {
    }
}
