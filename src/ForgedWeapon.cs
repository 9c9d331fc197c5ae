using UnityEngine;

namespace SelvaNex
{
    /// <summary>Armas forjadas na bigorna: a grade de voxels pintada vira o modelo da arma.</summary>
    public static class ForgedWeapon
    {
    }
}
