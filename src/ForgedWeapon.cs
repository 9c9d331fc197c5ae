using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Armas forjadas na bigorna: a grade de voxels pintada vira o modelo da arma.</summary>
    public static class ForgedWeapon
    {
        const float Vox = 0.06f;

        /// <summary>Grid as text: "WxH:" then one cell per value (-1 empty, else a Materials index), comma separated.</summary>
        public static string Serialize(int[,] grid)
        {
            if (grid == null) return "";
            int w = grid.GetLength(0), h = grid.GetLength(1);
            var sb = new StringBuilder();
            sb.Append(w).Append('x').Append(h).Append(':');
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (x + y > 0) sb.Append(',');
                    sb.Append(grid[x, y]);
                }
            return sb.ToString();
        }

        public static int[,] Parse(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;
            int colon = data.IndexOf(':'), x0 = data.IndexOf('x');
            if (colon < 0 || x0 < 0 || x0 > colon) return null;
            int w = int.Parse(data.Substring(0, x0)), h = int.Parse(data.Substring(x0 + 1, colon - x0 - 1));
            string[] cells = data.Substring(colon + 1).Split(',');
            if (cells.Length != w * h) return null;
            var g = new int[w, h];
            for (int i = 0; i < cells.Length; i++) g[i % w, i / w] = int.Parse(cells[i]);
            return g;
        }

        /// <summary>One voxel per painted cell, the grid standing up along local y from the grip.</summary>
        public static void Build(Transform parent, int type, string data)
        {
            var g = Parse(data);
            if (g == null) return;
            int w = g.GetLength(0), h = g.GetLength(1);
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                {
                    int m = g[x, y];
                    if (m < 0 || m >= Materials.Colors.Length) continue;
                    bool glow = m == 17 || m == 21 || (m >= 5 && m <= 10);
                    VoxelFactory.Cube(parent, new Vector3((x - w / 2) * Vox, y * Vox, 0f), Vector3.one * Vox, Materials.Colors[m], glow);
                }
        }
    }
}
