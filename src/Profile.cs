/*
 * Keeps the player's persistent profile as JSON in PlayerPrefs, cached in one static instance that
 * Current loads on first access. Load tries the account-suffixed key first, falls back to two
 * legacy keys, and repairs missing fields afterwards. Save, ImportJson and Unload write or drop
 * that cache. Award turns a match result into account XP, level-ups and per-weapon mastery XP,
 * then saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// JsonUtility serializes the public fields below.
    /// </summary>
    [Serializable]
    public class Profile
    {
        public string playerName = "Jogador";
        public int level = 1;
        public int xp;
        public int wins;
        public int losses;
        /// <summary>
        /// Holds one mastery XP total per weapon index; Load pads shorter saved arrays to 18 slots.
        /// </summary>
        public int[] masteryXp = new int[18];
        public int favoriteWeapon;
        public CharacterLook look = new CharacterLook
        {
            hairStyle = 0, hairColor = 0, skin = 1, eyeColor = 0, outfit = 0, accent = 0, accessory = 2
        };
        /// <summary>
        /// Holds Cosmetics.Key strings such as "Hair:10".
        /// </summary>
        public List<string> unlocks = new List<string>();

        private const string Key = "Drazzyg.Profile.v1";
        private const string OldKey = "ArenaTrovao.Profile.v1";
        private static Profile current;
        public static Profile Current
        {
            get { if (current == null) Load(); return current; }
        }

        public static void Load()
        {
            try
            {
                // Falls back in order: first the account-suffixed key; then the unsuffixed key
                // when logged in and Account.ClaimLegacy() returns true; then the older key when
                // not logged in or ClaimLegacy() returns true. ClaimLegacy can be called twice in
                // one load.
                string json = PlayerPrefs.GetString(Key + Account.Suffix, "");
                if (string.IsNullOrEmpty(json) && Account.LoggedIn && Account.ClaimLegacy())
                    json = PlayerPrefs.GetString(Key, "");
                if (string.IsNullOrEmpty(json) && (!Account.LoggedIn || Account.ClaimLegacy()))
                    json = PlayerPrefs.GetString(OldKey, "");
                current = string.IsNullOrEmpty(json) ? new Profile() : JsonUtility.FromJson<Profile>(json);
            }
            catch { current = new Profile(); }
            // The repair also runs after a failed parse. A short mastery array is copied into a
            // new 18-slot array, keeping the saved values at the front.
            if (current.masteryXp == null || current.masteryXp.Length < 18)
            {
                int[] fixedXp = new int[18];
                if (current.masteryXp != null)
                    Array.Copy(current.masteryXp, fixedXp, current.masteryXp.Length);
                current.masteryXp = fixedXp;
            }
            if (current.look == null)
                current.look = new CharacterLook();
            current.unlocks ??= new List<string>();
        }

        public static void Save()
        {
            // Reading Current here loads the profile first if it was never loaded.
            PlayerPrefs.SetString(Key + Account.Suffix, JsonUtility.ToJson(Current));
            PlayerPrefs.Save();
            WorldNet.MarkDirty();
        }

        public static void ImportJson(string json)
        {
            // The text is stored as is; the reload and field repair happen on the next Current
            // access.
            PlayerPrefs.SetString(Key + Account.Suffix, json);
            PlayerPrefs.Save();
            current = null; // recarrega
        }

        public static string ExportJson() => JsonUtility.ToJson(Current);

        /// <summary>
        /// The next Current access reads PlayerPrefs again.
        /// </summary>
        public static void Unload() { current = null; }

        /// <summary>
        /// Level 1 needs 100 XP, level 2 needs 160 and level 3 needs 220.
        /// </summary>
        public static int XpForLevel(int lvl) => 100 + (lvl - 1) * 60;
        public static int MasteryLevelFromXp(int xp)
        {
            int lvl = 1;
            // Subtracts each level's cost in turn. For example, 300 XP pays 150 for level 1, and
            // the remaining 150 falls short of the 250 for level 2, so the result is 2; negative
            // XP returns 1.
            while (xp >= MasteryXpForLevel(lvl)) { xp -= MasteryXpForLevel(lvl); lvl++; }
            return lvl;
        }
        public static int MasteryXpForLevel(int lvl) => 150 + (lvl - 1) * 100;

        public int MasteryLevel(int weapon) => MasteryLevelFromXp(masteryXp[weapon]);
        public float MasteryProgress(int weapon)
        {
            int xp = masteryXp[weapon]; int lvl = 1;
            while (xp >= MasteryXpForLevel(lvl)) { xp -= MasteryXpForLevel(lvl); lvl++; }
            // Leftover XP divided by the current level's cost, from 0 up to just below 1.
            return (float)xp / MasteryXpForLevel(lvl);
        }
        /// <summary>
        /// Level 2 needs 150 total mastery XP; level 4 needs 150 + 250 + 350 = 750.
        /// </summary>
        public bool HasAura(int weapon) => MasteryLevel(weapon) >= 2;
        public bool HasGoldenWeapon(int weapon) => MasteryLevel(weapon) >= 4;

        // Premia a partida: XP do jogador e maestria da arma usada.
        public MatchReward Award(bool won, float damage, int kills, int weapon)
        {
            MatchReward r = new MatchReward { won = won, oldLevel = level, oldMastery = MasteryLevel(weapon) };
            // For example, a win with 50 damage and 2 kills gives 100 + 20 + 50 = 170 XP.
            int xpGain = (won ? 100 : 40) + Mathf.RoundToInt(damage * 0.4f) + kills * 25;
            r.xp = xpGain;
            if (won) wins++; else losses++;
            xp += xpGain;
            // Can raise several levels at once, with leftover XP carried into the next level.
            while (xp >= XpForLevel(level)) { xp -= XpForLevel(level); level++; }
            // The same gain goes to the weapon's mastery, so weapon must be a valid index into
            // masteryXp.
            masteryXp[weapon] += xpGain;
            r.newLevel = level; r.newMastery = MasteryLevel(weapon);
            Save();
            return r;
        }
    }
}
