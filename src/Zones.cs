using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Per-zone data indexed by (int)Zone: names for players, level ranges, mood (fog, sky,
    /// storm, petals) and safety. WorldGen sets the realm and its level offset.
    /// </summary>
    public static class Zones
    {
        /// <summary>Added to every level range: 0 in Midgard (realm 0), 14 in Valhar (realm 1).</summary>
        public static int LevelOffset;
        public static int Realm;

        // Ranges the monster table was written for, one zone after another (Hub .. None).
        public static readonly int[] OldMinLv = { 0, 1, 5, 10, 12, 15, 18, 24, 26, 28, 30, 20, 0, 0, 0, 0 };
        public static readonly int[] OldMaxLv = { 0, 5, 10, 14, 16, 19, 25, 28, 30, 32, 35, 30, 0, 0, 0, 0 };
        // Ranges of the map as laid out now (MonsterDefs.RemapLevels moves the table onto them):
        // Midgard's spawn levels climb from 1 at the hub's edge to 30 by the coast, so the meadow
        // ring holds 1-10, the forest ring 9-20 and the five outer sectors share 20-30 (Raijorn,
        // 25 in the table, lands on 30, his spawn level); the islands and the sea keep theirs.
        public static readonly int[] MinLv = { 0, 1, 9, 20, 20, 20, 20, 20, 26, 28, 30, 20, 0, 0, 0, 0 };
        public static readonly int[] MaxLv = { 0, 10, 20, 30, 30, 30, 30, 30, 30, 32, 35, 30, 0, 0, 0, 0 };

        static Color H(string h) { return VoxelFactory.Hex(h); }

        public static readonly Color[] Fog =
        {
            H("cfe6f0"), H("d6ecf2"), H("a8c8a8"), H("ead2a4"), H("8a9a78"), H("dde8f4"), H("8a88a8"), H("9cc890"),
            H("5a3a34"), H("d8d0f0"), H("a8c8c8"), H("b8d8ec"), H("f0e4f4"), H("f0e4f4"), H("b8d8ec"), H("cfe6f0")
        };
        public static readonly Color[] Sky =
        {
            H("8ac8f0"), H("8ecdf4"), H("74aee0"), H("f0c890"), H("7a9a8a"), H("b8d8f4"), H("4a4a78"), H("78c0d8"),
            H("3a2428"), H("b8a8f0"), H("6ab0c8"), H("78b8f0"), H("a8c8ff"), H("a8c8ff"), H("78b8f0"), H("8ac8f0")
        };
        public static readonly float[] Storm = { 0f, 0f, 0f, 0f, 0.15f, 0.1f, 0.45f, 0.1f, 0.3f, 0f, 0.2f, 0.1f, 0f, 0f, 0.1f, 0f };
        public static readonly float[] Petals = { 1f, 0.6f, 0.2f, 0f, 0f, 0f, 0f, 0.3f, 0f, 0.4f, 0f, 0f, 0.8f, 0.8f, 0f, 0f };

        public static int Min(Zone z) { return MinLv[(int)z] + LevelOffset; }
        public static int Max(Zone z) { return MaxLv[(int)z] + LevelOffset; }

        /// <summary>Zones without monsters of their own.</summary>
        public static bool Safe(Zone z) { return z == Zone.Hub || z == Zone.Sky || z == Zone.City; }

        public static string LevelText(Zone z)
        {
            return Safe(z) ? "zona segura" : "nível " + Min(z) + "-" + Max(z);
        }

        public static string Name(Zone z)
        {
            switch (z)
            {
                case Zone.Hub: return Realm == 1 ? "Capitais de Valhar" : "Jardins da Árvore Mãe";
                case Zone.Meadow: return "Ar Aberto";
                case Zone.Forest: return "Floresta";
                case Zone.Desert: return "Deserto";
                case Zone.Swamp: return "Pântano";
                case Zone.Ice: return "Montanha Gelada";
                case Zone.Ruins: return "Ruínas";
                case Zone.Jungle: return "Selva";
                case Zone.Volcano: return "Vulcão";
                case Zone.Crystal: return "Cristal";
                case Zone.Pirate: return "Abismo dos Piratas";
                case Zone.Ocean: return Realm == 1 ? "Mar de Valhar" : "O Abismo";
                case Zone.Sky: return "Reino dos Céus";
                case Zone.City: return "Himmelstor";
                case Zone.Sea: return "Mar";
                default: return "";
            }
        }
    }
}
