using SelvaNex;
using Xunit;

public class WeaponTests
{
    // The forge's templates fix what ids 0..7 are (WorldMode.Template): the weapon of each id is
    // named after its template and the gunner's gauntlet shoots.
    [Theory]
    [InlineData(0, "Espada de", false)]
    [InlineData(1, "Espada Larga", false)]
    [InlineData(2, "Martelo de Guerra", false)]
    [InlineData(3, "Lança", false)]
    [InlineData(4, "Machado de Batalha", false)]
    [InlineData(5, "Claymore", false)]
    [InlineData(6, "Escudo", false)]
    [InlineData(7, "Manopla de Artilheiro", true)]
    public void IdsFollowTheForge(int id, string name, bool ranged)
    {
        Assert.StartsWith(name, ItemGen.Starter(id).name);
        Assert.Equal(ranged, WeaponRegistry.Sample(id).skills[0].kind == WeaponKit.Kind.Shot);
    }
}
