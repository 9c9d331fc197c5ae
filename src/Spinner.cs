using UnityEngine;

namespace SelvaNex
{
    public class Spinner : MonoBehaviour
    {
    }
}
