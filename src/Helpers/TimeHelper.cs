/*
 * Reads a stopwatch's elapsed time as fractional milliseconds, not rounded to whole ones.
 */
using System.Diagnostics;

namespace osu.Helpers
{
    internal static class TimeHelper
    {
        internal static double ElapsedMilliseconds(Stopwatch stopwatch) => stopwatch.Elapsed.TotalMilliseconds;
    }
}
