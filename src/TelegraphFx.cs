using UnityEngine;

namespace SelvaNex
{
    public class TelegraphFx : MonoBehaviour
    {
    }
}
