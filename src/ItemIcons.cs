using UnityEngine;

namespace SelvaNex
{
    /// <summary>Ícones dos itens (sem arte: placeholders em branco).</summary>
    public static class ItemIcons
    {
    }
}
