using Xunit;

public class FlagStateTests
{
    [Fact]
    public void FlagStartsFalseAndHoldsWhatIsSet()
    {
        FlagState flag = new FlagState();
        Assert.False(flag.GetValue());
        flag.SetValue(true);
        Assert.True(flag.GetValue());
    }
}
