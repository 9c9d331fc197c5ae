using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Ícones dos itens. Sem arte: um quadro em branco por tipo de item, feito uma vez.</summary>
    public static class ItemIcons
    {
        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        public static Texture2D Get(Item it)
        {
            if (it == null) return null;
            string key = it.rune ? "rune" : "w" + it.weapon;
            if (!cache.TryGetValue(key, out var t))
            {
                t = new Texture2D(32, 32) { name = "ItemIcon " + key };
                cache[key] = t;
            }
            return t;
        }
    }
}
