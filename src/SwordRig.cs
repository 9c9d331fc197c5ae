using UnityEngine;

namespace SelvaNex
{
    public class SwordRig : MonoBehaviour
    {
    }
}
