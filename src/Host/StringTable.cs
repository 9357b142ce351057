using System.Globalization;

/// <summary>
/// The program's hidden strings, looked up by number. Their table is not part of this code and is not decoded
/// here: each number stands for itself. Like a table, it gives one string instance per number.
/// </summary>
internal static class StringTable
{
    internal static string Get(int id) => string.Intern(id.ToString(CultureInfo.InvariantCulture));
}
