/*
 * Checks WorldMode's sea helpers through reflection. Several of them are static and are invoked
 * with a null target, which is why the binding flags include Static. The checks cover wave height
 * bounds and motion, the hull colour lookup with its fallback, per-type ship paint kept in
 * PlayerPrefs, and where a ship's seat lands as the ship turns.
 */
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("Saves")]
public class SeaTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    static object Call(object self, string name, params object[] args) =>
        typeof(WorldMode).GetMethod(name, Any).Invoke(self, args);

    [Fact]
    public void WavesStayLowAndRoll()
    {
        float moved = 0f;
        for (int x = -50; x <= 50; x += 7)
            for (int z = -50; z <= 50; z += 11)
            {
                // 150 grid points, each sampled at third-argument values 3 and 4.5; every height
                // stays within 0.32, and at least one point has to move by more than 0.05.
                float a = WorldMode.WaveH(x, z, 3f), b = WorldMode.WaveH(x, z, 4.5f);
                Assert.InRange(a, -0.32f, 0.32f);
                moved = Mathf.Max(moved, Mathf.Abs(a - b));
            }
        Assert.True(moved > 0.05f);
    }

    [Theory]
    [InlineData(0, "8a5a32")]    // "orig": the factory colour
    [InlineData(99, "8a5a32")]   // a paint the palette does not have
    [InlineData(2, "7a2a24")]
    public void HullPaintFallsBackToTheFactoryColour(int paint, string hex)
    {
        var pal = (string[])typeof(WorldMode).GetField("HullPal", Any).GetValue(null);
        Assert.Equal(VoxelFactory.Hex(hex), (Color)Call(null, "PalC", pal, paint, "8a5a32"));
    }

    [Fact]
    public void ShipyardPaintIsKeptPerShipType()
    {
        var wm = new GameObject("wm").AddComponent<WorldMode>();
        Call(wm, "SetShipLook", 1, new[] { 2, 3, 1, 4, 3, 2 });
        PlayerPrefs.Reload();
        Assert.Equal(new[] { 2, 3, 1, 4, 3, 2 }, (int[])Call(wm, "ShipLook", 1));
        // Only type 1 was set, so type 0 reads back as ShipLookN zeros.
        Assert.Equal(new int[WorldMode.ShipLookN], (int[])Call(wm, "ShipLook", 0));
    }

    [Fact]
    public void HelmTurnsWithTheShip()
    {
        var ship = new GameObject("ship").transform;
        ship.position = new Vector3(10f, 0f, 10f);
        // The galleon's helm stands 6.2 aft: heading east (yaw 90) puts it to the west.
        var helm = (Vector3)Call(null, "SeatWorld", ship, 1, 0, 90f);
        Assert.Equal(10f - 6.2f, helm.x, 3);
        Assert.Equal(10f, helm.z, 3);
        Assert.Equal(3.42f, helm.y, 3);
    }
}
