/// <summary>A chat channel as the server tells of it: its name.</summary>
internal class ReportBase
{
    internal string Name;

    internal ReportBase()
    {
    }

    /// <summary>Reads a channel from a server packet.</summary>
    internal ReportBase(BinaryReaderBase reader)
    {
        Name = reader.ReadString();
    }

    internal string afyd { get => Name; set => Name = value; }
}
