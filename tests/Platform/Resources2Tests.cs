using Xunit;

public class Resources2Tests
{
    [Fact]
    public void NamedImagesArePlaceholdersAndHiddenOnesAreAbsent()
    {
        Assert.Equal(24, Resources2.GetBitmap08().Width);
        Assert.NotNull(Resources2.GetBitmap13());
        Assert.Null(Resources2.GetBitmap14());
        Assert.Null(Resources2.GetText());
    }
}
