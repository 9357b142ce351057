/*
 * Checks that each GetProvider call returns a new provider over one shared store, and that
 * GetResourceStream returns null.
 */
using Xunit;

public class ResourceLoaderTests
{
    [Fact]
    public void ProvidersShareOneStoreAndTheHiddenResourceIsAbsent()
    {
        ResourceProvider first = ResourceLoader.GetProvider(), second = ResourceLoader.GetProvider();

        Assert.NotSame(first, second);
        Assert.Same(first.Store, second.Store);
        Assert.Null(ResourceLoader.GetResourceStream());
    }
}
