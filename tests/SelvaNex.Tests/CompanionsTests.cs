using System.IO;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("Saves")]
public class CompanionsTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    static object Call(WorldMode w, string name, params object[] args) => typeof(WorldMode).GetMethod(name, Any).Invoke(w, args);
    static void Set(WorldMode w, string name, object v) => typeof(WorldMode).GetField(name, Any).SetValue(w, v);

    static (WorldMode, Fighter) World(int level, int mount, bool sky)
    {
        WorldSave.Unload();
        WorldSave.Current.level = level;
        WorldSave.Current.mount = mount;
        var w = new GameObject("wm").AddComponent<WorldMode>();
        var f = new GameObject("p").AddComponent<Fighter>();
        f.Init("p", 0, Color.white, CharacterLook.Random(), 0, null, false, true);
        Set(w, "player", f);
        Set(w, "inSky", sky);
        return (w, f);
    }

    // Mounts come at MountLevel with one equipped; flying ones only at FlyLevel, and they fly
    // only in the sky. Dismounting lands the rider, and the appearance carries the mount only
    // while it is ridden.
    [Theory]
    [InlineData(29, 0, true, false, false)]
    [InlineData(30, -1, true, false, false)]
    [InlineData(30, 0, true, true, false)]
    [InlineData(30, 4, true, false, false)]
    [InlineData(50, 4, true, true, true)]
    [InlineData(50, 4, false, true, false)]
    public void MountAndFlyLevels(int level, int mount, bool sky, bool rides, bool flies)
    {
        var (w, f) = World(level, mount, sky);
        var args = new object[] { null };
        Assert.Equal(rides, (bool)typeof(WorldMode).GetMethod("CanMount", Any).Invoke(w, args));
        Assert.Equal(rides, args[0] == null);
        Call(w, "ToggleMount");
        Assert.Equal(rides, f.mounted);
        Assert.Equal(flies, f.flying);
        var ms = new MemoryStream();
        using (var bw = new BinaryWriter(ms)) Call(w, "WriteCompanionApp", bw);
        var r = new BinaryReader(new MemoryStream(ms.ToArray()));
        r.ReadInt16(); r.ReadByte();
        Assert.Equal(rides ? mount : -1, (int)r.ReadSByte());
        Call(w, "Dismount");
        Assert.False(f.mounted || f.flying);
    }

    // A pet lagging behind runs to its spot behind the owner and stops there; left farther
    // than FarSnap it reappears beside the owner at once.
    [Theory]
    [InlineData(8f, 60)]
    [InlineData(40f, 1)]
    public void PetFollowsItsOwner(float away, int frames)
    {
        var owner = new GameObject("dono").transform;
        var pet = PetFollower.Spawn(null, 3, 0, owner);
        owner.position = new Vector3(away, 0f, 0f);
        for (int i = 0; i < frames; i++) pet.Step(EngineLoop.Step);
        Vector3 d = pet.FollowSpot() - pet.transform.position; d.y = 0f;
        Assert.True(d.magnitude <= PetFollower.Near, "distância " + d.magnitude);
        pet.Step(EngineLoop.Step);
        Assert.False(pet.moving);
    }
}
