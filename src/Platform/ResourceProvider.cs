/// <summary>Gives access to the embedded resources held by a shared store.</summary>
internal sealed class ResourceProvider
{
    internal readonly ResourceStore Store;

    internal ResourceProvider(ResourceStore store)
    {
        Store = store;
    }
}
