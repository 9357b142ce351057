using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Helper class for loading the encrypted embedded resource.
/// </summary>
internal static class ResourceLoader
{
    private static ResourceStore store;

    /// <summary>
    /// Each thread decrypts and caches its own stream.
    /// </summary>
    [ThreadStatic]
    static Stream stream;

    /// <summary>
    /// Synchronized, so concurrent first calls create only one store. Every provider shares that
    /// store.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static ResourceProvider GetProvider()
    {
        if (store == null)
            store = new ResourceStore();
        return new ResourceProvider(store);
    }

    public static string GetResourceKey()
    {
        return StringTable.Get(-1423693723);
    }

    /// <summary>
    /// Gets the decrypted resource stream of the assembly.
    /// </summary>
    public static Stream GetResourceStream()
    {
        byte[] keyBytes = Encoding.ASCII.GetBytes("RESOURCE_KEY_PLACEHOLDER");

        // The stream is decrypted once per thread. Later calls return the same stream without
        // resetting its position.
        if (stream == null)
            stream = SecurityHelper.DecryptStream(typeof(ResourceLoader).Assembly.GetManifestResourceStream("a56cc9edfc4743c9f7fe503c0d77dfd1"), keyBytes, GetResourceKey());
        return stream;
    }
}
