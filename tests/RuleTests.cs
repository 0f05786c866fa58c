using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void SecondsToTextShowsMinutesAndTwoDigitSeconds()
    {
        Assert.Equal("0:05", SceneData.SecondsToText(5));
        Assert.Equal("2:01", SceneData.SecondsToText(121.7));
    }
}
