using System;

internal static class Program
{
    /// <summary>The first argument names the first mode; with none the program opens the empty screen.</summary>
    [STAThread]
    private static void Main(string[] args)
    {
        DisplayInfo.Run(args);
    }
}
