using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Ícones das habilidades. Sem arte: um quadro em branco por nome, feito uma vez.</summary>
    public static class SkillIcons
    {
        static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        public static Texture2D Get(string name, Color tint)
        {
            string key = name ?? "";
            if (!cache.TryGetValue(key, out var t))
            {
                t = new Texture2D(32, 32) { name = "SkillIcon " + key };
                cache[key] = t;
            }
            return t;
        }
    }
}
