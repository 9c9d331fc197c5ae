using UnityEngine;

namespace SelvaNex
{
    public class Fx : MonoBehaviour
    {
    }
}
