using UnityEngine;

namespace SelvaNex
{
    public class CameraRig : MonoBehaviour
    {
    }
}
