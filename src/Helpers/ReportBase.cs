/// <summary>A chat channel as the server tells of it: its name, topic and how many users are in it.</summary>
internal class ReportBase
{
    internal string Name;
    internal string Topic;
    internal int UserCount;

    internal ReportBase()
    {
    }

    /// <summary>Reads a channel from a server packet: name, topic, then the user count as a 16-bit number.</summary>
    internal ReportBase(BinaryReaderBase reader)
    {
        Name = reader.ReadString();
        Topic = reader.ReadString();
        UserCount = reader.ReadInt16();
    }
}
