using UnityEngine;

namespace SelvaNex
{
    /// <summary>The sky fountain's water: the pool's surface and eight jets arcing from the column into the basin.</summary>
    public static class FountainFx
    {
        public const int Jets = 8;
        const float JetFrom = 2.2f, JetTo = 6.2f, JetTop = 5.6f, PoolY = 0.4f;

        /// <summary>Where jet i lands on the pool around the fountain at center.</summary>
        public static Vector3 SplashPoint(Vector3 center, int i)
        {
            float a = (i % Jets) * Mathf.PI * 2f / Jets;
            return center + new Vector3(Mathf.Cos(a) * JetTo, PoolY, Mathf.Sin(a) * JetTo);
        }

        /// <summary>Builds the pool surface and the jets (chains of glowing drops along a parabola).</summary>
        public static void Build(Transform parent, Vector3 center)
        {
            var root = VoxelFactory.Pivot(parent, center, "FountainWater");
            Color water = new Color(0.55f, 0.86f, 0.96f);
            VoxelFactory.Cube(root, new Vector3(0f, PoolY, 0f), new Vector3(15.6f, 0.06f, 15.6f), water * 0.85f, true, false, false, "Pool");
            for (int i = 0; i < Jets; i++)
            {
                Vector3 end = SplashPoint(Vector3.zero, i);
                Vector3 dir = new Vector3(end.x, 0f, end.z).normalized;
                for (int k = 1; k < 10; k++)
                {
                    float t = k / 10f;
                    float r = Mathf.Lerp(JetFrom, JetTo, t);
                    float y = Mathf.Lerp(3.4f, PoolY, t) + Mathf.Sin(t * Mathf.PI) * (JetTop - 3.4f);
                    VoxelFactory.Cube(root, dir * r + Vector3.up * y, Vector3.one * 0.22f, water, true, false, false, "Drop");
                }
            }
        }
    }
}
