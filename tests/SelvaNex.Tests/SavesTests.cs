/*
 * Checks WorldSave persistence and the rules around it: a slot written and read back after a
 * PlayerPrefs reload, JSON export and import between slots with short arrays padded, and the local
 * offline character passing to the first account that comes online. Pure helpers are checked as
 * well: XP per level, free points, seeded item and rarity rolls, and random looks. The tests share
 * the save slots, so a slot is set through ImportJson before it is read.
 */
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("Saves")]
public class SavesTests
{
    [Fact]
    public void SlotIsSavedAndLoadedBackInANewRun()
    {
        WorldSave.Slot = 2;
        // An empty string clears the slot, as the null Peek shows, so Current starts from a blank
        // save.
        WorldSave.ImportJson(2, "");
        Assert.Null(WorldSave.Peek(2));
        var s = WorldSave.Current;
        s.charName = "Ana"; s.gold = 321; s.weapon = 4;
        var it = ItemGen.Starter(4);
        s.AddItem(it);
        s.weaponEquip[4] = it.uid;
        WorldSave.Save();

        // Reloading PlayerPrefs and unloading the cached save makes Current read slot 2 back from
        // storage, as a new run would.
        PlayerPrefs.Reload();
        WorldSave.Unload();
        var back = WorldSave.Current;
        Assert.Equal("Ana", back.charName);
        Assert.Equal(321, back.gold);
        // The one item added got uid 1, which weaponEquip holds, and the next uid moved on to 2.
        Assert.Equal(1, back.weaponEquip[4]);
        Assert.Equal(4, back.items[0].weapon);
        Assert.Equal(2, back.nextUid);
    }

    [Fact]
    public void ExportedSlotImportsIntoAnotherAndOldSavesArePadded()
    {
        WorldSave.ImportJson(1, "{\"charName\":\"Bia\",\"level\":7,\"weaponEquip\":[5],\"shrines\":[true]}");
        string json = WorldSave.ExportSlot(1);
        WorldSave.ImportJson(3, json);
        var s = WorldSave.Peek(3);
        Assert.Equal("Bia", s.charName);
        Assert.Equal(7, s.level);
        // The imported JSON had one-entry arrays; after the round trip they are padded to 18
        // weapons and 128 shrines, and their first entries keep their values.
        Assert.Equal(18, s.weaponEquip.Length);
        Assert.Equal(5, s.weaponEquip[0]);
        Assert.True(s.shrines[0]);
        Assert.Equal(128, s.shrines.Length);
        Assert.NotNull(s.look);
        WorldSave.ImportJson(0, "");
        Assert.Null(WorldSave.ExportSlot(0));
    }

    [Fact]
    public void LocalCharacterGoesToTheFirstAccountOnly()
    {
        try
        {
            Account.SetOnline("");
            WorldSave.ImportJson(0, "{\"charName\":\"Local\"}");
            Profile.Current.wins = 9; Profile.Save();
            // With the owner pref empty, the first account that comes online takes slot 0 and the
            // profile; a second account finds neither, and ClaimLegacy returns false.
            PlayerPrefs.SetString("Drazzyg.LegacyOwner", "");   // nobody has claimed the local data
            Account.SetOnline("primeira");
            Assert.Equal("Local", WorldSave.Peek(0).charName);
            Account.SetOnline("segunda");
            Assert.False(Account.ClaimLegacy());
            Assert.Null(WorldSave.Peek(0));
            Assert.Equal(0, Profile.Current.wins);
        }
        finally { Account.SetOnline(""); }
    }

    [Fact]
    public void RandomLookDrawsOnlyUnlockedVisibleStyles()
    {
        for (int i = 0; i < 40; i++)
        {
            var l = CharacterLook.Random();
            Assert.True(Cosmetics.IsUnlocked(CosmeticKind.Hair, l.hairStyle) && CharacterLook.HairAllowed(l.hairStyle, l.gender));
            Assert.True(Cosmetics.IsUnlocked(CosmeticKind.Outfit, l.outfitStyle));
            Assert.False(Cosmetics.Hidden(CosmeticKind.Eyes, l.eyeStyle) || Cosmetics.Hidden(CosmeticKind.Mouth, l.mouthStyle));
        }
    }

    [Theory]
    [InlineData(1, 72)]
    [InlineData(10, 1800)]
    [InlineData(49, 31752)]
    public void XpToNextGrowsWithLevel(int level, int xp)
    {
        Assert.Equal(xp, WorldSave.XpToNext(level));
    }

    [Fact]
    public void PointsFreeCountsLevelsAndBossesLessSpent()
    {
        var s = new WorldSave { level = 10, bossKills = 1 };
        s.passives.Add(3); s.passives.Add(4);
        s.ranks[0] = 1;
        // Level 10 gives 9 points and one boss kill adds 1; two passives and one rank spend 3,
        // leaving 7.
        Assert.Equal(9 + 1 - 3, s.PointsFree);
    }

    [Fact]
    public void SameSeedRollsTheSameItem()
    {
        var a = ItemGen.Equipment(new System.Random(7), 12, Rarity.Epic);
        var b = ItemGen.Equipment(new System.Random(7), 12, Rarity.Epic);
        Assert.Equal(JsonUtility.ToJson(a), JsonUtility.ToJson(b));
        Assert.Equal(2, a.sockets);
        Assert.True(ItemGen.Rune(new System.Random(7), 12, Rarity.Rare).rune);
    }

    [Fact]
    public void RarityRollsKeepTheirFloorAndCeiling()
    {
        var rng = new System.Random(1);
        for (int i = 0; i < 400; i++)
        {
            Assert.NotEqual(Rarity.Legendary, ItemGen.RollRarity(rng, 50, true, false));
            Assert.True(ItemGen.RollRarity(rng, 1, false, true, true) >= Rarity.Epic);
        }
    }
}
