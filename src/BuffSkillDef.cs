/*
 * Plain data holding a support skill's name, description, two floats and a party flag.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Habilidad de apoyo.</summary>
    public class BuffSkillDef
    {
        public string name;
        public string desc;
        public float cd, dur;
        public bool party;
    }
}
