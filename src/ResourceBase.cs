/// <summary>
/// Abstract component that derives from ComponentBase; only code that can see its internal
/// constructor can subclass it.
/// </summary>
public abstract class ResourceBase : ComponentBase
{
    /// <summary>
    /// Passes the context and descriptor to the ComponentBase constructor unchanged.
    /// </summary>
    internal ResourceBase(ViewContext context, ContentDescriptor descriptor) : base(context, descriptor) {}
}
