using System;
using System.Collections.Generic;
using System.IO;

internal enum LogTarget
{
    Runtime,
    Debug,
    Performance
}

internal enum LogLevel
{
    Verbose,
    Normal,
    Important
}

/// <summary>
/// Writes lines to the log of one target: Logs/&lt;target&gt;.log beside the program.
/// </summary>
internal sealed class Logger
{
    internal static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

    private static readonly Dictionary<LogTarget, Logger> shared = new Dictionary<LogTarget, Logger>();

    private readonly LogTarget target;
    private readonly bool toFile;

    private Logger(LogTarget target, bool toFile)
    {
        this.target = target;
        this.toFile = toFile;
    }

    /// <summary>A logger of <paramref name="target"/>; <paramref name="toFile"/> writes its lines to the file too.</summary>
    internal static Logger Create(LogTarget target, bool toFile) => new Logger(target, toFile);

    internal void Log(string text, LogLevel level)
    {
        string line = DateTime.Now.ToString("HH:mm:ss") + (level == LogLevel.Important ? " ! " : "   ") + text;
        if (!toFile)
            return;
        lock (shared)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, target.ToString().ToLowerInvariant() + ".log"), line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>Logs to the shared file logger of <paramref name="target"/>.</summary>
    internal static void Log(string text, LogTarget target, LogLevel level)
    {
        Logger logger;
        lock (shared)
            if (!shared.TryGetValue(target, out logger))
                shared[target] = logger = Create(target, true);
        logger.Log(text, level);
    }
}
