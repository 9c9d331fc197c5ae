using System;

namespace SelvaNex
{
    /// <summary>Um móvel colocado num terreno (posição local e rotação).</summary>
    [Serializable]
    public class PlotItem
    {
        public int kind;
        public float x, z, rot;
    }
}
