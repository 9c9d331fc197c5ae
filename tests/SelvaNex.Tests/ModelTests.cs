/*
 * Builds character, pet and mount voxel rigs and checks their transform hierarchy and material
 * colours. It also covers CharacterLook's static rules: the JSON round trip, index wrapping,
 * retired-style repair and the gender filters for hair and outfits. The helpers Under and Paints
 * let the rig tests inspect a built hierarchy without relying on node names beyond the rig's own
 * fields.
 */
using System.Linq;
using SelvaNex;
using UnityEngine;
using Xunit;

public class ModelTests
{
    /// <summary>
    /// Walks from t up through its parents; t counts as under itself, and a null t gives false.
    /// </summary>
    static bool Under(Transform t, Transform parent)
    {
        for (var p = t; p != null; p = p.parent) if (p == parent) return true;
        return false;
    }

    /// <summary>
    /// Compares as Color32 so colours that differ only below byte precision still match; inactive
    /// children are searched too.
    /// </summary>
    static bool Paints(Transform t, Color c) =>
        t.GetComponentsInChildren<MeshRenderer>(true).Any(r => ((Color32)r.sharedMaterial.color).Equals((Color32)c));

    [Fact]
    public void CharacterRigFollowsTheLook()
    {
        var skin = VoxelFactory.Hex("a86f4c");
        var look = new CharacterLook { gender = 1, hairStyle = 2, outfit = 3, skinO = skin, accessory = 7 };
        var parent = new GameObject("npc").transform;
        var m = VoxelFactory.BuildCharacter(parent, look, Color.red);

        // The pose chain the game moves: root > hips > legs, torso > head, arms > hands.
        Assert.Same(parent, m.root.parent);
        Assert.Same(m.root, m.hips.parent);
        Assert.Same(m.hips, m.legL.parent);
        Assert.Same(m.hips, m.torso.parent);
        Assert.Same(m.torso, m.head.parent);
        Assert.Same(m.torso, m.armR.parent);
        Assert.Same(m.armR, m.handR.parent);
        Assert.Same(m.armL, m.handL.parent);
        // Left limbs sit at negative local x and right limbs at positive, so a mirrored rig fails
        // here.
        Assert.True(m.armL.localPosition.x < 0f && m.armR.localPosition.x > 0f);
        Assert.True(m.legL.localPosition.x < 0f && m.legR.localPosition.x > 0f);
        Assert.Equal(Vector3.one * VoxelFactory.HeadScale, m.head.localScale);

        // Colours: the override wins over the palette, unset ones come from the palette.
        Assert.True(Paints(m.head, skin));
        Assert.False(Paints(m.head, CharacterLook.SkinColors[0]));
        Assert.True(Paints(m.torso, CharacterLook.OutfitColors[3]));
        Assert.NotNull(m.head.Find("Accessory"));
        // At this point the parent holds only this one rig, so its renderer count, inactive ones
        // included, must equal the rig's renderers array.
        Assert.Equal(parent.GetComponentsInChildren<Renderer>(true).Length, m.renderers.Length);

        // No accessory, no accessory pivot.
        look.accessory = 0;
        // This second rig shares the parent, but only its own head is searched, so the first rig's
        // accessory cannot interfere.
        Assert.Null(VoxelFactory.BuildCharacter(parent, look, Color.red).head.Find("Accessory"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void EveryHairStyleBuildsForBothGenders(int gender)
    {
        // BuildHairShape's switch draws styles 0..58 (58 is the Koerai hair).
        Assert.Equal(59, CharacterLook.HairStyleNames.Length);
        var parent = new GameObject("c").transform;
        Color hair = VoxelFactory.Hex("123456"), skin = VoxelFactory.Hex("f0d0b0");
        for (int s = 0; s < CharacterLook.HairStyleNames.Length; s++)
        {
            // The same index also drives outfit, eyes and accessory, so each builds beside every
            // hair style; fixed hair and skin overrides make the colour check unambiguous.
            var look = new CharacterLook { gender = gender, hairStyle = s, outfitStyle = s, eyeStyle = s, accessory = s, hairO = hair, skinO = skin };
            var m = VoxelFactory.BuildCharacter(parent, look, Color.blue);
            // The egg-bald style draws its scalp in the skin colour; every other style in the hair's.
            Assert.True(Paints(m.head, s == 52 ? skin : hair), "hair style " + s);
        }
    }

    [Fact]
    public void LookSurvivesJson()
    {
        var look = new CharacterLook { gender = 1, hairStyle = 58, makeup = 3, accentO = VoxelFactory.Hex("d9b75a") };
        var back = JsonUtility.FromJson<CharacterLook>(JsonUtility.ToJson(look));
        Assert.Equal(58, back.hairStyle);
        // Female follows from the restored gender of 1.
        Assert.True(back.Female);
        Assert.Equal((Color32)look.accentO, (Color32)back.accentO);
        Assert.Equal(0f, back.hairO.a);   // unset overrides stay unset
    }

    [Theory]
    [InlineData(-1, 5, 4)]
    [InlineData(5, 5, 0)]
    [InlineData(12, 5, 2)]
    [InlineData(-6, 5, 4)]
    public void ModWrapsBothWays(int v, int n, int want)
    {
        // Mod keeps results in 0..n-1 for negative input too: -6 with n 5 gives 4, where C#'s %
        // would give -1.
        Assert.Equal(want, CharacterLook.Mod(v, n));
    }

    [Theory]
    [InlineData(12, 0, 0, true)]
    [InlineData(0, 5, 0, true)]
    [InlineData(0, 0, 2, true)]
    [InlineData(27, 5 + 8, 2 + 6, true)]   // wrapped indexes of the retired styles too
    [InlineData(11, 4, 3, false)]
    public void FixRetiredMovesRetiredStyles(int eyes, int mouth, int makeup, bool changed)
    {
        var look = new CharacterLook { eyeStyle = eyes, mouthStyle = mouth, makeup = makeup };
        Assert.Equal(changed, CharacterLook.FixRetired(look));
        // Whatever the input, the repaired indexes, wrapped by each list's length, never land on
        // the retired eye 12, mouth 5 or makeup 2.
        Assert.NotEqual(12, CharacterLook.Mod(look.eyeStyle, CharacterLook.EyeStyleNames.Length));
        Assert.NotEqual(5, CharacterLook.Mod(look.mouthStyle, CharacterLook.MouthStyleNames.Length));
        Assert.NotEqual(2, CharacterLook.Mod(look.makeup, CharacterLook.MakeupNames.Length));
        // A second pass finds nothing to change, so FixRetired reports false once a look has been
        // repaired.
        Assert.False(CharacterLook.FixRetired(look));
    }

    [Theory]
    [InlineData(58, 0, false)]   // the Koerai hair is for female characters
    [InlineData(58, 1, true)]
    [InlineData(58, -1, true)]   // no filter
    [InlineData(52, 1, false)]
    [InlineData(0, 0, true)]
    [InlineData(0, 1, true)]
    public void HairFitsGender(int style, int gender, bool allowed)
    {
        // A gender of -1 skips the filter, letting the female-only style 58 through.
        Assert.Equal(allowed, CharacterLook.HairAllowed(style, gender));
    }

    [Fact]
    public void FixHairGivesAnAllowedStyleAndOutfitsFollowGender()
    {
        var look = new CharacterLook { gender = 0, hairStyle = 58 };
        // FixHair changes the look in place rather than returning a new one.
        CharacterLook.FixHair(look);
        Assert.True(CharacterLook.HairAllowed(look.hairStyle, 0));
        Assert.False(CharacterLook.OutfitAllowed(22, 0));
        Assert.True(CharacterLook.OutfitAllowed(22, 1));
        // Outfit indexes wrap by the outfit list's length, so 22 plus that length is allowed
        // wherever 22 is.
        Assert.True(CharacterLook.OutfitAllowed(22 + CharacterLook.OutfitStyleNames.Length, 1));
    }

    [Fact]
    public void EveryPetBuilds()
    {
        var parent = new GameObject("pets").transform;
        foreach (var d in Companions.Pets)
        {
            var rig = Companions.BuildPet(parent, d, 3);
            Assert.NotNull(rig.body);
            Assert.True(Under(rig.head, rig.body), d.name);
            Assert.NotNull(rig.tail);
            // Birds get two legs, every other kind four.
            Assert.Equal(d.kind == PetKind.Bird ? 2 : 4, rig.legs.Count);
            Assert.Equal(d.size, rig.root.localScale.x, 4);
            Assert.True(Under(rig.accessory, rig.head), d.name);
        }
    }

    [Fact]
    public void EveryMountBuilds()
    {
        var parent = new GameObject("mounts").transform;
        foreach (var d in Companions.Mounts)
        {
            var rig = Companions.BuildMount(parent, d);
            Assert.True(Under(rig.head, rig.body), d.name);
            Assert.Equal(4, rig.legs.Count);
            // Wings exist as a pair exactly when the def flies.
            Assert.Equal(d.fly, rig.wingL != null && rig.wingR != null);
            Assert.True(Paints(rig.body, d.body), d.name);
        }
    }
}
