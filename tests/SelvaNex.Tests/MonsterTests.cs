using SelvaNex;
using Xunit;

public class MonsterTests
{
    [Fact]
    public void CatalogueBuilds()
    {
        Assert.NotEmpty(MonsterDefs.All);
    }
}
