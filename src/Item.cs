using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Um item do inventário: equipamento de arma ou runa.</summary>
    [Serializable]
    public class Item
    {
        public int uid;
    }
}
