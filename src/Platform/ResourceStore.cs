/// <summary>The one store of embedded resources that every ResourceProvider shares.</summary>
internal sealed class ResourceStore
{
}
