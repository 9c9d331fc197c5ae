using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Materiais de mineração e forja, pelo índice guardado em WorldSave.mats e nos veios
    /// (WorldGen.OreFor): os minérios vão de 12 a 17 e 20; o Celestium vem dos chefes.
    /// </summary>
    public static class Materials
    {
        public static readonly string[] Names =
        {
            "Madeira", "Couro", "Osso", "Pedra", "Tecido",
            "Rubi", "Safira", "Esmeralda", "Ametista", "Pérola",
            "Coral", "Ouro", "Minério de Cobre", "Minério de Ferro", "Minério de Prata",
            "Minério de Mitril", "Minério de Adamantita", "Minério de Cristal", "Escama de Dragão", "Essência Sombria",
            "Minério de Magma", "Celestium"
        };

        public static readonly Color[] Colors =
        {
            VoxelFactory.Hex("8a5a32"), VoxelFactory.Hex("6b4226"), VoxelFactory.Hex("e8e0c8"), VoxelFactory.Hex("8c8c8c"), VoxelFactory.Hex("d8cfb8"),
            VoxelFactory.Hex("e0304a"), VoxelFactory.Hex("3a6cf0"), VoxelFactory.Hex("2fc46a"), VoxelFactory.Hex("a050e0"), VoxelFactory.Hex("f4eee6"),
            VoxelFactory.Hex("ff7f6a"), VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("c8703a"), VoxelFactory.Hex("a8adb4"), VoxelFactory.Hex("dfe6ee"),
            VoxelFactory.Hex("7fd8e8"), VoxelFactory.Hex("5a4a7a"), VoxelFactory.Hex("b8f0ff"), VoxelFactory.Hex("3a8a5a"), VoxelFactory.Hex("40205a"),
            VoxelFactory.Hex("ff5a1a"), VoxelFactory.Hex("8af0ff")
        };
    }
}
