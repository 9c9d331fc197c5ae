using System;
using System.Collections.Generic;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("Saves")]
public class ProgressTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

    static void Call(WorldMode w, string name, params object[] args) => typeof(WorldMode).GetMethod(name, Any).Invoke(w, args);

    static (WorldMode, WorldSave) Fresh()
    {
        WorldSave.Unload();
        var s = WorldSave.Current;
        s.level = 1; s.xp = 0; s.ascLevel = 0; s.ascXp = 0; s.ascPoints = 0; s.ascSpent = new int[6];
        s.weapon = 2; s.weaponLv = new int[18]; s.weaponXp = new int[18];
        return (new GameObject("wm").AddComponent<WorldMode>(), s);
    }

    // The player's fighter with the given weapon, as the world holds it.
    static Fighter PlayerOf(WorldMode w, int weapon)
    {
        var f = new GameObject("p").AddComponent<Fighter>();
        f.Init("p", 0, Color.white, CharacterLook.Random(), weapon, null, false, true);
        typeof(WorldMode).GetField("player", Any).SetValue(w, f);
        return f;
    }

    // Kill XP: one gain crosses several levels keeping the rest, the XP buff scales it, and
    // at level 50 it all goes to ascension, one celestial point per level, up to 30.
    [Fact]
    public void XpLevelsUpThenFillsAscension()
    {
        var (w, s) = Fresh();
        Call(w, "GainXp", WorldSave.XpToNext(1) + WorldSave.XpToNext(2) + 5);
        Assert.Equal(3, s.level);
        Assert.Equal(5, s.xp);

        w.buffs.Add(new Buff { kind = BuffKind.Xp, value = 0.5f, until = Time.time + 60f });
        s.level = 50; s.xp = 0;
        Call(w, "GainXp", WorldMode.AscXpNeed(0));     // x1.5 with the buff
        Assert.Equal(0, s.xp);
        Assert.Equal(1, s.ascLevel);
        Assert.Equal(1, s.ascPoints);
        Assert.Equal(WorldMode.AscXpNeed(0) / 2, s.ascXp);

        s.ascLevel = 29; s.ascPoints = 0; s.ascSpent = new int[] { 10, 10, 9, 0, 0, 0 };
        Call(w, "GainAscXp", 10_000_000);
        Assert.Equal(30, s.ascLevel);
        Assert.Equal(0, s.ascXp);
        Assert.Equal(1, s.ascPoints);               // 30 levels - 29 spent
    }

    // Weapon mastery: the weapon in hand levels and ascends at 30, then stops.
    [Fact]
    public void WeaponMasteryAscendsAtThirty()
    {
        var (w, s) = Fresh();
        Call(w, "GainWeaponXp", WorldMode.WeaponXpNeed(0) + WorldMode.WeaponXpNeed(1));
        Assert.Equal(2, s.weaponLv[2]);
        Assert.Equal(0, s.weaponLv[0]);
        s.weaponLv[2] = 29;
        Call(w, "GainWeaponXp", int.MaxValue / 2);
        Assert.True(s.IsAscended(2));
        Assert.Equal(0, s.weaponXp[2]);
    }

    // What the save holds reaches the player's fighter as a weapon change joins it
    // (RefreshEquipment, then ApplyStats): the level, the new weapon's item (power, bonus, rune),
    // a tree node, a celestial point and a bought buff raise its hit; its life is the new weapon's.
    [Fact]
    public void SaveReachesTheFighter()
    {
        var (w, s) = Fresh();
        var f = PlayerOf(w, 2);
        s.level = 11; s.ascSpent[0] = 5; s.ascSpent[1] = 2;
        s.passives = new List<int> { Find(n => n.kind == PNodeKind.Minor && n.links.Contains(0) && n.stats[0] == PStat.Damage) };
        var it = ItemGen.Starter(8);
        it.power = 20; it.stat = PStat.Damage; it.value = 0.1f;
        it.runes.Add(new Item { rune = true, stat = PStat.Crit, value = 0.05f });
        s.AddItem(it); s.weaponEquip[8] = it.uid;
        Call(w, "AddBuff", BuffKind.Damage, 0.2f, 12f);
        Call(w, "SwitchToWeapon", 8);
        Assert.Equal(95f * (1f + 0.15f * 10 + 0.03f * 2), f.maxHp, 2);
        Assert.Equal(f.maxHp, f.hp, 2);
        Assert.Equal(0.05f, f.Stat(Fighter.BuffStat.Crit), 4);
        var hit = (HitInfo)typeof(Fighter).GetMethod("HitOf", Any).Invoke(f, new object[] { f.weapon.skills[0], false });
        Assert.Equal((10f + 20f) * 2f * (1f + 0.1f + 0.03f + 0.1f + 0.2f), hit.damage, 2);
    }

    // Rolled bonuses act (ItemGen, then ApplyStats as a weapon change joins them): each rare
    // item and rune raises its holder's life or a fighter stat that a rule reads (none reads
    // Luck), and the rune wand's buff skill, cast, raises one too.
    [Fact]
    public void RolledBonusesAct()
    {
        var (w, s) = Fresh();
        var f = PlayerOf(w, 16);
        s.passives.Clear(); s.weaponEquip[16] = 0;
        float Acting()
        {
            float v = f.maxHp;
            foreach (Fighter.BuffStat b in Enum.GetValues(typeof(Fighter.BuffStat))) if (b != Fighter.BuffStat.Luck) v += f.Stat(b);
            return v;
        }
        Call(w, "SwitchToWeapon", 16);
        float bare = Acting();
        var rng = new System.Random(5);
        for (int i = 0; i < 40; i++)
        {
            var it = i % 2 == 0 ? ItemGen.Equipment(rng, 20, Rarity.Rare, 16) : ItemGen.Starter(16);
            if (i % 2 == 1) it.runes.Add(ItemGen.Rune(rng, 20, Rarity.Rare));
            s.AddItem(it); s.weaponEquip[16] = it.uid;
            Call(w, "SwitchToWeapon", 16);
            Assert.True(Acting() > bare, (it.runes.Count > 0 ? it.runes[0] : it).stat.ToString());
        }
        s.weaponEquip[16] = 0;
        Call(w, "SwitchToWeapon", 16);
        f.weapon.skills[1] = WeaponKit.Ascension(16);
        typeof(Fighter).GetMethod("Use", Any).Invoke(f, new object[] { 1 });
        Assert.True(Acting() > bare);
    }

    static int Find(Func<PNode, bool> f) => WorldMode.Tree.FindIndex(n => f(n));

    // A node needs a free point, an owned neighbour (the start and weapon roots are owned),
    // and on a weapon branch the weapon's level.
    [Theory]
    [InlineData("firstMinor", 1, 0, true)]
    [InlineData("firstMinor", 0, 0, false)]
    [InlineData("secondMinor", 5, 0, false)]
    [InlineData("start", 5, 0, false)]
    [InlineData("weaponNode", 5, 4, false)]
    [InlineData("weaponNode", 5, 5, true)]
    public void TreePointRules(string node, int points, int weaponLv, bool can)
    {
        int first = Find(n => n.kind == PNodeKind.Minor && n.links.Contains(0));
        int id = node switch
        {
            "firstMinor" => first,
            "secondMinor" => Find(n => n.kind == PNodeKind.Minor && n.weapon < 0 && n.links.Contains(first) && n.id != 0),
            "start" => 0,
            _ => Find(n => n.weapon == 3 && n.reqWeaponLevel == 5),
        };
        var lv = new int[18]; lv[3] = weaponLv;
        Assert.Equal(can, WorldMode.CanTake(id, new List<int>(), points, lv));
        if (node == "secondMinor") Assert.True(WorldMode.CanTake(id, new List<int> { first }, points, lv));
    }

    // The sword's ascension skill: its node ("Habilidade 4") names it in K; the node taken does
    // nothing to Q and E until the elder's ascension, then a click puts the skill on Q, where it
    // is used with its own cooldown, and the next click moves it to E.
    [Fact]
    public void AscensionSkillChosenInTreeGoesOnItsKey()
    {
        var (w, s) = Fresh();
        s.weapon = 0; s.level = 50; s.weaponLv[0] = 30; s.ascWeapons = 0; s.passives.Clear();
        var f = PlayerOf(w, 0);
        var branch = WorldMode.Tree.FindAll(n => n.weapon == 0 && !n.weaponRoot);
        var asc = WeaponKit.Ascension(0);
        Assert.Contains(asc.name, (string)typeof(WorldMode).GetMethod("NodeText", Any).Invoke(w, new object[] { branch[2] }));
        for (int i = 0; i < 3; i++) Call(w, "TakeNode", branch[i]);
        Assert.Equal(3, s.passives.Count);
        Assert.False(f.weapon.skills[1] == asc || f.weapon.skills[2] == asc);

        s.ascWeapons = 1;
        Call(w, "TakeNode", branch[2]);
        Assert.Same(asc, f.weapon.skills[1]);
        typeof(Fighter).GetMethod("Use", Any).Invoke(f, new object[] { 1 });
        Assert.Equal(asc.cd, f.weapon.cooldown[0]);
        Call(w, "TakeNode", branch[2]);
        Assert.Same(asc, f.weapon.skills[2]);
        Assert.Same(WeaponRegistry.Sample(0).skills[1], f.weapon.skills[1]);
    }

    [Theory]
    [InlineData(true, false, false, 1f)]
    [InlineData(false, true, false, 0.45f)]
    [InlineData(false, true, true, 0.9f)]
    [InlineData(false, false, false, 0.07f)]
    [InlineData(true, false, true, 1f)]
    public void LootChanceByKind(bool boss, bool elite, bool dungeon, float chance)
    {
        Assert.Equal(chance, WorldMode.LootChance(boss, elite, dungeon), 4);
    }

    [Theory]
    [InlineData(0, "Recruta")]
    [InlineData(99, "Recruta")]
    [InlineData(100, "Soldado")]
    [InlineData(50000, "General")]
    public void RankFollowsHonor(int honor, string rank) => Assert.Equal(rank, WorldMode.RankOf(honor));

    // Every quest names a monster that exists (a renamed monster would break the quest line).
    [Fact]
    public void QuestsTargetRealMonsters()
    {
        foreach (var q in Quests.List)
        {
            Assert.InRange(q.target, 0, MonsterDefs.All.Count - 1);
            Assert.True(q.count > 0);
        }
    }

    [Fact]
    public void ForgedGridSurvivesSerialize()
    {
        var g = new int[3, 4];
        for (int x = 0; x < 3; x++) for (int y = 0; y < 4; y++) g[x, y] = (x + y) % 3 == 0 ? -1 : x * 4 + y;
        Assert.Equal(g, ForgedWeapon.Parse(ForgedWeapon.Serialize(g)));
    }
}
