using System;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Um terreno comprado: dono, casa construída e os móveis colocados nele.</summary>
    [Serializable]
    public class PlotData
    {
        public string key;
        public string owner;
        public int house = -1;
        public float houseX, houseZ, houseRot;
        public List<PlotItem> items = new List<PlotItem>();
    }
}
