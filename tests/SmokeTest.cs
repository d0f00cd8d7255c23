using Xunit;

public class SmokeTest : GameTest
{
    [Fact]
    public void SceneStartsWithTheStocks()
    {
        Assert.Equal(50, GameManager.Instance.Nectar);
        Assert.Equal("50", Find<TMPro.TextMeshProUGUI>("nectarText").text);
    }
}
