using UnityEngine;

namespace SelvaNex
{
    public class Projectile : MonoBehaviour
    {
    }
}
