using UnityEngine;

namespace SelvaNex
{
    public class PetFollower : MonoBehaviour
    {
    }
}
