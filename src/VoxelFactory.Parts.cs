using System.Globalization;
using UnityEngine;

namespace SelvaNex
{
    // The voxel builder's shared parts: colours, boxes, pivots and materials.
    public static partial class VoxelFactory
    {
        /// <summary>"rrggbb" or "rrggbbaa" to a colour; text that is not one gives plain grey.</summary>
        public static Color Hex(string h)
        {
            if (h != null && h.StartsWith("#")) h = h.Substring(1);
            if (h == null || (h.Length != 6 && h.Length != 8)
                || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return new Color(0.5f, 0.5f, 0.5f, 1f);
            if (h.Length == 6) v = (v << 8) | 0xff;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
}
