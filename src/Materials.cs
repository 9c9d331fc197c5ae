using UnityEngine;

namespace SelvaNex
{
    /// <summary>Materiais de mineração e forja: nomes e cores.</summary>
    public static class Materials
    {
    }
}
