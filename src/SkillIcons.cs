using UnityEngine;

namespace SelvaNex
{
    /// <summary>Ícones das habilidades (placeholders em branco).</summary>
    public static class SkillIcons
    {
    }
}
