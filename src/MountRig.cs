using UnityEngine;

namespace SelvaNex
{
    public class MountRig : MonoBehaviour
    {
    }
}
