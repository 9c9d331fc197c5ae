using UnityEngine;

namespace SelvaNex
{
    public class RuneMine : MonoBehaviour
    {
    }
}
