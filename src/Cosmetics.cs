/*
 * Defines the cosmetic catalog and decides which styles a player may pick. The All property builds
 * one cached list of entries on first use, through the Add, Earn and Drop helpers. Each entry
 * carries a price, an achievement predicate or a drop label. IsUnlocked checks three things in
 * turn: per-category free index thresholds, the string keys stored in Profile.Current.unlocks, and
 * the entry's predicate. A newly met predicate is persisted through Unlock. Step, RandomUnlocked
 * and the counters walk indexes up to the CharacterLook list lengths and filter them with
 * IsUnlocked plus Fits, which adds gender rules on top of Hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The members' integer order indexes the FreeCount array, so reordering or inserting members
    /// changes which free threshold applies to each kind.
    /// </summary>
    public enum CosmeticKind
    {
        Hair,
        Eyes,
        Outfit,
        Accessory,
        Mouth,
        Makeup
    }

    public class CosmeticEntry
    {
        public CosmeticKind kind;
        public int index;
        /// <summary>
        /// Zero for entries made by Earn or Drop, since only Add sets a price.
        /// </summary>
        public int price;
        /// <summary>
        /// Drop entries are recognized by this text being exactly BossDrop.
        /// </summary>
        public string requirement = "";
        /// <summary>
        /// Null for Add and Drop entries; when set, IsUnlocked calls it and treats a thrown
        /// exception as not earned.
        /// </summary>
        public Func<bool> earned;   // desbloqueado por feito
    }

    public static class Cosmetics
    {
        // Grátis por categoria (os primeiros de cada lista).
        private static readonly int[] FreeCount = { 6, 4, 4, 6, 999, 999 };
        /// <summary>
        /// Null until All is first read; Add, Earn and Drop append to it, so they can only run
        /// inside that build.
        /// </summary>
        private static List<CosmeticEntry> all;

        /// <summary>
        /// Entries for these two indexes get neither a price nor a predicate, so IsUnlocked reports
        /// them only once their key is already in the profile's unlock list.
        /// </summary>
        public const int KoeraiHair = 58;
        public const int KoeraiOutfit = 22;
        public const string KoeraiDrop = "Drop raro de monstros (personagem feminina)";

        public static List<CosmeticEntry> All
        {
            get
            {
                // Built once and cached; every later read returns the same list instance.
                if (all != null) return all;
                all = new List<CosmeticEntry>();
                // Cabelos
                Add(CosmeticKind.Hair, 6, 120);
                Add(CosmeticKind.Hair, 7, 120);
                Add(CosmeticKind.Hair, 8, 180);
                Add(CosmeticKind.Hair, 9, 150);
                // Predicates read WorldSave.Current or Profile.Current only when IsUnlocked
                // invokes them, not while the list is being built.
                Earn(CosmeticKind.Hair, 10, "Chegue ao nível 15 no Mundo", () => WorldSave.Current.level >= 15);
                Add(CosmeticKind.Hair, 11, 220);
                Add(CosmeticKind.Hair, 12, 100);
                Add(CosmeticKind.Hair, 13, 160);
                // An always-true predicate makes a style free beyond the FreeCount threshold; the
                // first IsUnlocked check on it records the key in the profile.
                Earn(CosmeticKind.Hair, 14, "Grátis", () => true);
                Add(CosmeticKind.Hair, 15, 120);
                Earn(CosmeticKind.Hair, 16, "Grátis", () => true);
                Earn(CosmeticKind.Hair, 17, "Chegue ao nível 5 no Mundo", () => WorldSave.Current.level >= 5);
                Add(CosmeticKind.Hair, 18, 140);
                Earn(CosmeticKind.Hair, 19, "Grátis", () => true);
                Add(CosmeticKind.Hair, 20, 140);
                Add(CosmeticKind.Hair, 21, 120);
                Add(CosmeticKind.Hair, 22, 160);
                Earn(CosmeticKind.Hair, 23, "Grátis", () => true);
                Earn(CosmeticKind.Hair, 24, "Chegue ao nível 25 no Mundo", () => WorldSave.Current.level >= 25);
                Add(CosmeticKind.Hair, 25, 150);
                Add(CosmeticKind.Hair, 26, 180);
                Add(CosmeticKind.Hair, 27, 160);
                Add(CosmeticKind.Hair, 28, 140);
                Earn(CosmeticKind.Hair, 29, "Grátis", () => true);
                Add(CosmeticKind.Hair, 30, 180);
                Add(CosmeticKind.Hair, 31, 200);
                Add(CosmeticKind.Hair, 32, 160);
                Earn(CosmeticKind.Hair, 33, "Derrote um chefe de região", () => WorldSave.Current.giantKills >= 1);
                Add(CosmeticKind.Hair, 34, 220);
                Earn(CosmeticKind.Hair, 35, "Grátis", () => true);
                // Hair 36 to 57 are all free, and outfits 16 to 21 are registered here as free as
                // well.
                for (int h = 36; h <= 57; h++)
                    Earn(CosmeticKind.Hair, h, "Grátis", () => true);
                for (int o = 16; o <= 21; o++)
                    Earn(CosmeticKind.Outfit, o, "Grátis", () => true);

                // Olhos
                Add(CosmeticKind.Eyes, 4, 140);
                Add(CosmeticKind.Eyes, 5, 90);
                Add(CosmeticKind.Eyes, 6, 140);
                Earn(CosmeticKind.Eyes, 7, "Vença 10 partidas na Arena", () => Profile.Current.wins >= 10);
                Add(CosmeticKind.Eyes, 8, 260);
                Add(CosmeticKind.Eyes, 9, 90);
                for (int e = 10; e <= 14; e++)
                    if (e != 12) Earn(CosmeticKind.Eyes, e, "Grátis", () => true);

                // Roupa
                Add(CosmeticKind.Outfit, 4, 200);
                Add(CosmeticKind.Outfit, 5, 260);
                Add(CosmeticKind.Outfit, 6, 180);
                // Unlocks once the world quest counter reaches 8.
                Earn(CosmeticKind.Outfit, 7, "Derrote 4 Cavaleiros do Trovão (missão)", () => WorldSave.Current.quest >= 8);
                Add(CosmeticKind.Outfit, 8, 320);
                Earn(CosmeticKind.Outfit, 9, "Derrote Raijorn, o Dragão do Trovão", () => WorldSave.Current.bossKills >= 1);
                Add(CosmeticKind.Outfit, 10, 220);
                Add(CosmeticKind.Outfit, 11, 300);
                Add(CosmeticKind.Outfit, 12, 340);
                Add(CosmeticKind.Outfit, 13, 280);
                Add(CosmeticKind.Outfit, 14, 200);
                Add(CosmeticKind.Outfit, 15, 300);

                // Acessórios
                Add(CosmeticKind.Accessory, 6, 90);
                Earn(CosmeticKind.Accessory, 7, "Chegue ao nível 20 no Mundo", () => WorldSave.Current.level >= 20);
                Add(CosmeticKind.Accessory, 8, 120);
                Add(CosmeticKind.Accessory, 9, 150);
                Add(CosmeticKind.Accessory, 10, 110);
                Add(CosmeticKind.Accessory, 11, 130);
                Add(CosmeticKind.Accessory, 12, 160);
                Drop(CosmeticKind.Accessory, 13);
                Add(CosmeticKind.Accessory, 14, 90);
                Add(CosmeticKind.Accessory, 15, 240);
                Add(CosmeticKind.Accessory, 16, 130);
                Add(CosmeticKind.Accessory, 17, 180);
                Earn(CosmeticKind.Accessory, 18, "Derrote Raijorn, o Dragão do Trovão", () => WorldSave.Current.bossKills >= 1);
                Add(CosmeticKind.Accessory, 19, 110);
                // Hat 13 is already registered as a drop above, so it is skipped to avoid a second
                // entry that Find would never return.
                foreach (int hat in BossHats)
                    if (hat != 13) Drop(CosmeticKind.Accessory, hat);
                Add(CosmeticKind.Accessory, 25, 380);
                Add(CosmeticKind.Accessory, 26, 150);
                Add(CosmeticKind.Accessory, 27, 300);
                Add(CosmeticKind.Accessory, 28, 180);
                Add(CosmeticKind.Accessory, 29, 450);
                Add(CosmeticKind.Accessory, 30, 420);
                Add(CosmeticKind.Accessory, 31, 220);
                Add(CosmeticKind.Accessory, 32, 600);

                // Added directly so they carry the KoeraiDrop text instead of BossDrop, which
                // leaves IsBossDrop false for them.
                all.Add(new CosmeticEntry { kind = CosmeticKind.Hair, index = KoeraiHair, requirement = KoeraiDrop });
                all.Add(new CosmeticEntry { kind = CosmeticKind.Outfit, index = KoeraiOutfit, requirement = KoeraiDrop });

                return all;
            }
        }

        static void Add(CosmeticKind k, int i, int price)
        {
            all.Add(new CosmeticEntry { kind = k, index = i, price = price });
        }

        static void Earn(CosmeticKind k, int i, string req, Func<bool> f)
        {
            all.Add(new CosmeticEntry { kind = k, index = i, requirement = req, earned = f });
        }

        public const string BossDrop = "Drop de chefe";
        static void Drop(CosmeticKind k, int i)
        {
            all.Add(new CosmeticEntry { kind = k, index = i, requirement = BossDrop });
        }

        public static bool IsBossDrop(CosmeticEntry e)
        {
            // Matching is by requirement text alone, so any entry whose requirement equals
            // BossDrop counts, whichever helper created it.
            return e != null && e.requirement == BossDrop;
        }

        /// <summary>
        /// Concatenating the enum uses its member name, so Hair and 10 give "Hair:10"; these
        /// strings are what Profile.unlocks stores.
        /// </summary>
        public static string Key(CosmeticKind k, int i) => k + ":" + i;

        public static CosmeticEntry Find(CosmeticKind k, int i)
        {
            // Linear scan that triggers the catalog build on first use; it returns the first
            // match, or null for indexes without an entry, such as those below FreeCount.
            foreach (var e in All) if (e.kind == k && e.index == i) return e;
            return null;
        }

        public static bool IsUnlocked(CosmeticKind k, int i)
        {
            // FreeCount is indexed by the enum's position. Hair 0 to 5, Eyes and Outfit 0 to 3,
            // and Accessory 0 to 5 pass here, and so does any Mouth or Makeup index below 999. For
            // example, Hair 4 returns true here, while Hair 10 falls through to the later checks.
            if (i < FreeCount[(int)k]) return true;
            Profile p = Profile.Current;
            // A stored key is checked before the predicate, so an unlock stays in effect even if
            // its condition later stops holding.
            if (p.unlocks != null && p.unlocks.Contains(Key(k, i))) return true;
            var e = Find(k, i);
            if (e != null && e.earned != null)
            {
                bool ok; try { ok = e.earned(); } catch { ok = false; }
                // A met predicate is persisted at once, so this check can write and save the
                // profile. Loops such as UnlockedCount, Step and RandomUnlocked may therefore save
                // several times.
                if (ok) { Unlock(k, i); return true; }
            }
            return false;
        }

        public static void Unlock(CosmeticKind k, int i)
        {
            Profile p = Profile.Current;
            // Guards against a profile whose unlock list is null before adding to it.
            p.unlocks ??= new List<string>();
            string key = Key(k, i);
            // Duplicate keys are ignored, and the profile is saved only when a new key is added.
            if (!p.unlocks.Contains(key)) { p.unlocks.Add(key); Profile.Save(); }
        }

        public static int Count(CosmeticKind k)
        {
            // Any kind not listed, which here is only Accessory, uses the accessory name list.
            switch (k)
            {
                case CosmeticKind.Hair: return CharacterLook.HairStyleNames.Length;
                case CosmeticKind.Eyes: return CharacterLook.EyeStyleNames.Length;
                case CosmeticKind.Outfit: return CharacterLook.OutfitStyleNames.Length;
                case CosmeticKind.Mouth: return CharacterLook.MouthStyleNames.Length;
                case CosmeticKind.Makeup: return CharacterLook.MakeupNames.Length;
                default: return CharacterLook.AccessoryNames.Length;
            }
        }

        public static string Name(CosmeticKind k, int i)
        {
            switch (k)
            {
                // Each index passes through CharacterLook.Mod with the list length before the
                // array lookup.
                case CosmeticKind.Hair: return CharacterLook.HairStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Eyes: return CharacterLook.EyeStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Outfit: return CharacterLook.OutfitStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Mouth: return CharacterLook.MouthStyleNames[CharacterLook.Mod(i, Count(k))];
                case CosmeticKind.Makeup: return CharacterLook.MakeupNames[CharacterLook.Mod(i, Count(k))];
                default: return CharacterLook.AccessoryNames[CharacterLook.Mod(i, Count(k))];
            }
        }

        public static string KindName(CosmeticKind k)
        {
            switch (k)
            {
                case CosmeticKind.Hair: return "Cabelo";
                case CosmeticKind.Eyes: return "Olhos";
                case CosmeticKind.Outfit: return "Roupa";
                case CosmeticKind.Mouth: return "Boca";
                case CosmeticKind.Makeup: return "Maquiagem";
                default: return "Acessório";
            }
        }

        public static int UnlockedCount(CosmeticKind k)
        {
            int n = 0;
            for (int i = 0; i < Count(k); i++) if (IsUnlocked(k, i)) n++;
            return n;
        }

        // Estilos incompatíveis com o gênero do personagem ficam invisíveis (carinha/decote
        // masculino num avatar feminino etc.). gender < 0 desativa o filtro (ex.: preview
        // animado com gênero alternando).
        static bool Fits(CosmeticKind k, int i, int gender)
        {
            // Hidden styles fail for every gender, including a gender below zero, which otherwise
            // disables filtering.
            if (Hidden(k, i)) return false;
            switch (k)
            {
                case CosmeticKind.Outfit: return CharacterLook.OutfitAllowed(i, gender);
                case CosmeticKind.Hair: return CharacterLook.HairAllowed(i, gender);
                // With gender below zero makeup always fits; otherwise it fits only when
                // CharacterLook.Mod(gender, 2) is 1.
                case CosmeticKind.Makeup: return gender < 0 || CharacterLook.Mod(gender, 2) == 1; // maquiagem = feminina
                default: return true;
            }
        }

        // Operarios (Eyes 12), Carinha normal (Mouth 5) e Makeup 2 foram desativados:
        // nao entram na escolha nem nos sorteios.
        public static bool Hidden(CosmeticKind k, int i)
        {
            // The comparison is made after CharacterLook.Mod, so the rule applies to whatever
            // index maps to 12, 5 or 2.
            if (k == CosmeticKind.Eyes && CharacterLook.Mod(i, Count(k)) == 12) return true;
            if (k == CosmeticKind.Mouth && CharacterLook.Mod(i, Count(k)) == 5) return true;
            if (k == CosmeticKind.Makeup && CharacterLook.Mod(i, Count(k)) == 2) return true;
            return false;
        }

        public static int Step(CosmeticKind k, int cur, int dir, int gender = -1)
        {
            // Tries at most Count(k) positions from cur in direction dir and returns the first one
            // that is both unlocked and fits. For example, with 10 styles, cur 8 and dir 1, it
            // checks 9, then 0, 1 and so on, and with dir 1 the last candidate is cur itself. If
            // Count is zero the loop is skipped and cur is returned.
            int n = Count(k);
            int j = cur;
            for (int s = 0; s < n; s++)
            {
                j = CharacterLook.Mod(j + dir, n);
                if (IsUnlocked(k, j) && Fits(k, j, gender)) return j;
            }
            return cur; // nada desbloqueado/compatível além do atual
        }

        // Estilo aleatório já desbloqueado de uma categoria.
        public static int RandomUnlocked(CosmeticKind k, int gender = -1)
        {
            List<int> ok = new List<int>();
            for (int i = 0; i < Count(k); i++) if (IsUnlocked(k, i) && Fits(k, i, gender)) ok.Add(i);
            // Returns 0 when no index qualifies. The integer overload of Random.Range excludes its
            // upper bound, so every collected index can be picked.
            return ok.Count == 0 ? 0 : ok[UnityEngine.Random.Range(0, ok.Count)];
        }

        /// <summary>
        /// BossHats are the accessory indexes registered as drops in All, with 13 added separately.
        /// ShopHats, 25 to 32, are each registered there with a price.
        /// </summary>
        public static readonly int[] BossHats = { 13, 20, 21, 22, 23, 24 };
        public static readonly int[] ShopHats = { 25, 26, 27, 28, 29, 30, 31, 32 };

        /// <summary>
        /// Unlike the one-argument overload, this one also applies Fits, so hidden and
        /// gender-incompatible styles are not counted; a gender below zero leaves only the Hidden
        /// filter.
        /// </summary>
        public static int UnlockedCount(CosmeticKind k, int gender)
        {
            int n = 0;
            for (int i = 0; i < Count(k); i++) if (IsUnlocked(k, i) && Fits(k, i, gender)) n++;
            return n;
        }

        /// <summary>
        /// Counts the styles that fit regardless of whether they are unlocked.
        /// </summary>
        public static int CountFor(CosmeticKind k, int gender)
        {
            int n = 0;
            for (int i = 0; i < Count(k); i++) if (Fits(k, i, gender)) n++;
            return n;
        }
    }
}
