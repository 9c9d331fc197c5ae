using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// How a character looks: style indexes into the catalogues below, colour indexes into the
    /// palettes, and optional colour overrides (the *O fields) that NPCs use instead of a palette
    /// entry. Saved in the profile and slots and sent online as JSON, so fields only.
    /// </summary>
    [Serializable]
    public class CharacterLook
    {
        public int gender;           // 0 masculino, 1 feminino
        public int hairStyle;
        public int hairColor;
        public int skin;
        public int eyeStyle;
        public int eyeColor;
        public int mouthStyle;
        public int makeup;
        public int outfitStyle;
        public int outfit;
        public int accent;
        public int accessory;
        // An override with alpha 0 (the default) is unset and the palette index is used.
        public Color hairO, skinO, eyeO, outfitO, accentO;

        public bool Female => Mod(gender, 2) == 1;

        // ---------------- catalogues (indexes are saved: only ever append) ----------------

        public static readonly string[] GenderNames = { "Masculino", "Feminino" };

        // One name for each style that VoxelFactory.BuildHairShape draws.
        public static readonly string[] HairStyleNames =
        {
            "Coque no alto", "Liso longo", "Rabo de cavalo", "Crista", "Chanel",
            "Coque bagunçado", "Marias-chiquinhas", "Liso com franja grossa", "Preso para trás", "Raspado",
            "Coques rebeldes", "Liso com franja lateral", "Franja de lado", "Topete", "Flat top com pente",
            "Coroa afundada", "Chanel com franja", "Brisa do mar", "Despenteado", "Prega de coração",
            "Camadas", "Pompons", "Tranças de lã", "Undercut", "Volume alto",
            "Topete desfiado", "Nós bantu", "Rabo com fita", "Repartido com volume", "Corte lobo",
            "Twists duplos", "Laço no meio", "Cachos soltos", "Twists espaciais", "Rabo com lenço",
            "Cacho barril", "Cachos de açúcar", "Leque fofo", "Chama", "Brincos",
            "Pompom crespo", "Plumas", "Liso com risca", "Mechas presas", "Rabos com presilha",
            "Maegami", "Liso emoldurado", "Cool OL", "Corte princesa", "Laço branco",
            "Dreads", "Cachos suaves", "Careca", "Caracóis com joia", "Rabos duplos",
            "Cortinas com faixas", "Ondas suaves", "Risca ao meio", "Amaterasu"
        };

        public static readonly string[] EyeStyleNames =
        {
            "Normal", "Serenos", "Grandes", "Cílios", "Felinos",
            "Fechados", "Bravos", "Campeão", "Estrelas", "Alegres",
            "Sonolentos", "Brilho de anime", "Operários", "Heterocromia", "Luminosos"
        };

        public static readonly string[] MouthStyleNames =
        {
            "Sorriso", "Neutra", "Sorriso aberto", "Biquinho", "Dentinho",
            "Carinha normal", "Língua de fora", "Séria"
        };

        public static readonly string[] MakeupNames =
        {
            "Nenhuma", "Blush", "Delineado", "Batom", "Sombra", "Blush e batom"
        };

        public static readonly string[] OutfitStyleNames =
        {
            "Aventureiro", "Camiseta", "Gibão", "Túnica mística", "Colete de couro",
            "Jardineira", "Jaqueta", "Armadura de Cavaleiro", "Vestido", "Armadura do Trovão",
            "Ninja", "Pirata", "Samurai", "Terno", "Manto",
            "Peito aberto", "Moletom", "Uniforme escolar", "Macacão", "Blusa de frio",
            "Saia plissada", "Roupa de praia", "Koerai"
        };

        public static readonly string[] AccessoryNames =
        {
            "Nenhum", "Faixa", "Bandana", "Óculos", "Orelhas de elfo",
            "Tapa-olho", "Óculos redondos", "Coroa", "Flor no cabelo", "Tiara",
            "Tricórnio", "Laço", "Fones de ouvido", "Chifres de demônio", "Gorro",
            "Auréola", "Orelhas de gato", "Máscara ninja", "Chifres do Trovão", "Boné",
            "Elmo de chefe", "Coroa de gelo", "Chapéu de bruxa", "Elmo de caveira", "Coroa de chamas",
            "Chapéu de aba larga", "Cartola", "Chapéu de vaqueiro", "Boina", "Chapéu de mago",
            "Chapéu de samurai", "Chapéu de palha", "Coroa imperial"
        };

        static Color H(string h) { return VoxelFactory.Hex(h); }

        public static readonly Color[] HairColors =
        {
            H("2b2233"), H("5a3a22"), H("8b5a35"), H("d9a34a"), H("f2d16b"), H("e8edf5"),
            H("c0453c"), H("ff8cc6"), H("3fa9ff"), H("3fd6a4"), H("8a6ad0"), H("15131b")
        };
        public static readonly Color[] SkinColors =
        {
            H("ffe0c7"), H("f5c9a3"), H("dca27a"), H("a86f4c"), H("7a4a30"), H("4e2f20")
        };
        public static readonly Color[] EyeColors =
        {
            H("3a2d20"), H("3fa9ff"), H("5cae28"), H("8b5a35"), H("b46bff"), H("ffd23f"),
            H("e8433f"), H("63e6ff"), H("1a1420")
        };
        public static readonly Color[] OutfitColors =
        {
            H("3d6fb5"), H("c0453c"), H("2f8a7a"), H("d9b75a"), H("7a6ab8"), H("2a2433"),
            H("f8f4ec"), H("6b4a2f"), H("4aa88a"), H("e88a3a"), H("ff8fc0"), H("848c9a")
        };
        public static readonly Color[] AccentColors =
        {
            H("d9b75a"), H("f8f4ec"), H("e8433f"), H("63e6ff"), H("5cff9a"), H("b46bff"),
            H("ffb347"), H("1a1420")
        };

        // ---------------- rules ----------------

        /// <summary>Index wrapped into 0..n-1, negatives included (-1 is the last).</summary>
        public static int Mod(int v, int n)
        {
            int m = v % n;
            return m < 0 ? m + n : m;
        }

        // Styles drawn for one gender only. Everything else fits both. The Koerai set (hair 58,
        // outfit 22: Cosmetics.KoeraiHair / KoeraiOutfit) drops for female characters only.
        static readonly int[] MaleHair = { 9, 13, 14, 23, 39, 52 };
        static readonly int[] FemaleHair = { 6, 19, 21, 31, 44, 47, 48, 49, 53, 54, 58 };
        static readonly int[] MaleOutfits = { 15 };
        static readonly int[] FemaleOutfits = { 8, 20, 22 };

        // Styles taken out of the game (see Cosmetics.Hidden); saves that still hold them are
        // moved to the first style of the list.
        const int RetiredEyes = 12, RetiredMouth = 5, RetiredMakeup = 2;

        static bool Fits(int[] male, int[] female, int i, int gender)
        {
            if (gender < 0) return true;
            int[] other = Mod(gender, 2) == 1 ? male : female;
            return Array.IndexOf(other, i) < 0;
        }

        /// <summary>Whether the hair style may be worn by this gender; gender &lt; 0 allows all.</summary>
        public static bool HairAllowed(int style, int gender)
        {
            return Fits(MaleHair, FemaleHair, Mod(style, HairStyleNames.Length), gender);
        }

        /// <summary>Whether the outfit may be worn by this gender; gender &lt; 0 allows all.</summary>
        public static bool OutfitAllowed(int style, int gender)
        {
            return Fits(MaleOutfits, FemaleOutfits, Mod(style, OutfitStyleNames.Length), gender);
        }

        /// <summary>Gives the look the first hair style that its gender may wear.</summary>
        public static void FixHair(CharacterLook look)
        {
            for (int i = 0; i < HairStyleNames.Length; i++)
                if (HairAllowed(i, look.gender)) { look.hairStyle = i; return; }
        }

        /// <summary>Moves retired eye, mouth and makeup styles to the first style; true if any moved.</summary>
        public static bool FixRetired(CharacterLook look)
        {
            bool changed = false;
            if (Mod(look.eyeStyle, EyeStyleNames.Length) == RetiredEyes) { look.eyeStyle = 0; changed = true; }
            if (Mod(look.mouthStyle, MouthStyleNames.Length) == RetiredMouth) { look.mouthStyle = 0; changed = true; }
            if (Mod(look.makeup, MakeupNames.Length) == RetiredMakeup) { look.makeup = 0; changed = true; }
            return changed;
        }

        /// <summary>A random look whose styles are unlocked (Cosmetics), fit its gender and are not retired.</summary>
        public static CharacterLook Random()
        {
            var look = new CharacterLook();
            look.gender = UnityEngine.Random.Range(0, 2);
            look.hairStyle = Cosmetics.RandomUnlocked(CosmeticKind.Hair, look.gender);
            look.outfitStyle = Cosmetics.RandomUnlocked(CosmeticKind.Outfit, look.gender);
            look.eyeStyle = Cosmetics.RandomUnlocked(CosmeticKind.Eyes, look.gender);
            look.mouthStyle = Cosmetics.RandomUnlocked(CosmeticKind.Mouth, look.gender);
            look.makeup = look.gender == 1 ? Cosmetics.RandomUnlocked(CosmeticKind.Makeup, look.gender) : 0;
            look.accessory = Cosmetics.RandomUnlocked(CosmeticKind.Accessory, look.gender);
            look.hairColor = UnityEngine.Random.Range(0, HairColors.Length);
            look.skin = UnityEngine.Random.Range(0, SkinColors.Length);
            look.eyeColor = UnityEngine.Random.Range(0, EyeColors.Length);
            look.outfit = UnityEngine.Random.Range(0, OutfitColors.Length);
            look.accent = UnityEngine.Random.Range(0, AccentColors.Length);
            FixRetired(look);
            return look;
        }

        // The colours BuildCharacter paints with: the override when set, else the palette entry.
        public Color HairC => Pick(hairO, HairColors, hairColor);
        public Color SkinC => Pick(skinO, SkinColors, skin);
        public Color EyeC => Pick(eyeO, EyeColors, eyeColor);
        public Color OutfitC => Pick(outfitO, OutfitColors, outfit);
        public Color AccentC => Pick(accentO, AccentColors, accent);

        static Color Pick(Color o, Color[] list, int i)
        {
            return o.a > 0f ? o : list[Mod(i, list.Length)];
        }
    }
}
