using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A fighter's weapon: its kit of skills (basic, skill 1, skill 2, ultimate, ascension), their cooldowns,
    /// the ultimate's charge and the weapon's base stats.
    /// </summary>
    public class Weapon
    {
        public int id = -1;
        public string Name = "";
        public Color FxColor = Color.white;
        public float MaxHp = 100f, PreferredRange = 2.5f, MoveSpeed = 6.5f;
        public WeaponKit.Skill[] skills;
        /// <summary>Seconds left on skill 1, skill 2 and the dodge.</summary>
        public readonly float[] cooldown = new float[3];
        public float basicTimer, ultCharge;

        public string[] AbilityNames
        {
            get
            {
                var n = new string[4];
                for (int i = 0; i < 4; i++) n[i] = skills[i] != null ? skills[i].name : "";
                return n;
            }
        }
        /// <summary>Name and text of the skill in slot 0 (skill 1), 1 (skill 2), 2 (ultimate) or 3 (ascension).</summary>
        public string PoolName(int slot) => skills[slot + 1]?.name ?? "";
        public string PoolDesc(int slot) => skills[slot + 1]?.desc ?? "";
        public string UltDesc => skills[3]?.desc ?? "";

        public void Tick(float dt)
        {
            basicTimer -= dt;
            for (int i = 0; i < cooldown.Length; i++) if (cooldown[i] > 0f) cooldown[i] -= dt;
        }
    }
}
