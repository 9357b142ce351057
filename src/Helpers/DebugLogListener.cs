using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

/// <summary>Catches what is written to Debug, line by line, until the lines are taken.</summary>
internal sealed class DebugLogListener : TraceListener
{
    private readonly StringBuilder line = new StringBuilder();
    private readonly List<string> lines = new List<string>();

    public override void Write(string message)
    {
        lock (lines)
            line.Append(message);
    }

    public override void WriteLine(string message)
    {
        lock (lines)
        {
            lines.Add(line.Append(message).ToString());
            line.Clear();
        }
    }

    /// <summary>The whole lines caught since the last call.</summary>
    internal IEnumerable<string> DrainLines()
    {
        lock (lines)
        {
            string[] taken = lines.ToArray();
            lines.Clear();
            return taken;
        }
    }
}
