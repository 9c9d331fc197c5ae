/*
 * Runs one raid from entry to exit on the shared generated world, calling WorldMode's private
 * UpdateDungeon by reflection instead of running frames, and using interactables by their exact
 * prompt text. Entering, walking to a room center, forcing Morthak's Summon cooldown and zeroing
 * his life each take effect only after the next UpdateDungeon pass, so each check is preceded by
 * an Update call.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class RaidTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    readonly WorldFixture fx;
    public RaidTests(WorldFixture fx) { this.fx = fx; }

    /// <summary>
    /// Reads a field by reflection on the object's runtime type, so it also works on the raid room
    /// objects, whose type is not named here.
    /// </summary>
    static object Get(object self, string name) => self.GetType().GetField(name, Any).GetValue(self);

    // Midgard's raid portal is entered, its rooms wake as the player walks in (a warden in its
    // room, Morthak in the boss hall, whose Summon raises the fallen), his fall leaves the chest
    // and the way out leads back to the portal.
    [Fact]
    public void ThePortalLeadsThroughTheCryptToMorthakAndBack()
    {
        WorldSave.Unload();
        var w = new GameObject("wm").AddComponent<WorldMode>();
        w.gen = fx.Use(0);
        w.player = new GameObject("p").AddComponent<Fighter>();
        w.player.Init("p", 0, Color.white, CharacterLook.Random(), 0, null, false, true);
        // Starts three units behind the raid entrance so the first UpdateDungeon pass offers the
        // entry prompt; First in Use throws if no interactable has that exact text.
        w.player.Teleport(w.gen.raidEntrance + Vector3.back * 3f);
        void Update() => typeof(WorldMode).GetMethod("UpdateDungeon", Any).Invoke(w, null);
        void Use(string prompt) => ((System.Collections.Generic.List<Interactable>)Get(w, "interactables")).First(i => i.prompt == prompt).use();
        Update();
        Use("Entrar na raid  -  Cripta de Morthak");
        Assert.True(w.inRaid && w.inDungeon);
        Assert.InRange(w.player.transform.position.y, WorldMode.RaidY, WorldMode.RaidY + 0.5f);

        var rooms = ((IList)Get(w, "raidRooms")).Cast<object>().ToList();
        bool Is(object r, string flag) => (bool)Get(r, flag);
        Assert.Equal(14, rooms.Count);
        // Of the 14 rooms, one entrance, three branches, three miniboss rooms and one boss hall
        // carry these flags.
        Assert.Equal(new[] { 1, 3, 3, 1 }, new[] { "entrance", "branch", "miniboss", "boss" }.Select(f => rooms.Count(r => Is(r, f))));
        Fighter Alive(int id) => w.fighters.FirstOrDefault(f => f != null && f.IsAlive && f.monsterDef?.id == id);
        void Walk(object room) { w.player.Teleport((Vector3)Get(room, "center")); Update(); }

        Walk(rooms.First(r => Is(r, "miniboss")));
        Assert.NotNull(Alive(MonsterDefs.BoneWardenId));
        Walk(rooms.First(r => Is(r, "boss")));
        Fighter morthak = Alive(MonsterDefs.NecroId);
        Assert.NotNull(morthak);
        morthak.weapon.cooldown[0] = 18f;        // he casts Summon
        Update();
        Assert.Equal(4, ((IList)Get(w, "raidSummons")).Count);

        // Zeroed life counts only after the next UpdateDungeon pass, which has to leave the chest
        // prompt that is used below.
        morthak.hp = 0f;
        Update();
        int gold = WorldSave.Current.gold;
        Use("Abrir baú da masmorra");
        Assert.True(WorldSave.Current.gold > gold);
        Use("Sair da raid");
        Assert.False(w.inRaid || w.inDungeon);
        Assert.True((w.player.transform.position - w.gen.raidEntrance).magnitude < 10f);
        Object.Destroy(w.gameObject);
    }
}
