using System;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// Um item do inventário: equipamento de uma arma (com encaixes de runa) ou uma runa.
    /// uid 0 é "nenhum" (WorldSave.AddItem dá o uid).
    /// </summary>
    [Serializable]
    public class Item
    {
        public int uid;
        public string name = "";
        public bool rune;
        public int weapon;                  // tipo de arma (0..17) do equipamento
        public Rarity rarity;
        public int level = 1;
        public int power;                   // dano somado à arma
        public PStat stat;                  // bônus do item
        public float value;                 // tamanho do bônus (fração: 0.05 = 5%)
        public int element;                 // runa: 1..4
        public int sockets;                 // encaixes de runa do equipamento
        public List<Item> runes = new List<Item>();
    }
}
