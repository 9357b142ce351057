// Stands in for Newtonsoft.Json's internal JsonWriter.ContainerPath (the path of the container being written),
// which no public member gives; it is read from the writer itself.
using System.Reflection;
using Newtonsoft.Json;

public static class JsonWriterPath
{
    private static readonly PropertyInfo containerPath = typeof(JsonWriter).GetProperty("ContainerPath", BindingFlags.Instance | BindingFlags.NonPublic);

    public static string GetPath(this JsonWriter writer) => (string)containerPath.GetValue(writer, null);
}
