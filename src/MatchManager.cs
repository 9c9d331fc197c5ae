using UnityEngine;

namespace SelvaNex
{
    public class MatchManager : MonoBehaviour
    {
    }
}
