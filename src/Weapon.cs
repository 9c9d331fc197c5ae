using UnityEngine;

namespace SelvaNex
{
    public class Weapon
    {
    }
}
