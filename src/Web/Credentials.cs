using System;
using System.Security.Cryptography;
using System.Text;

internal static partial class ApiConstants
{
    /// <summary>The player's user name and password settings, which the web requests carry.</summary>
    internal static readonly Credentials Credentials = new Credentials();
}

/// <summary>A user name and password, kept as settings.</summary>
internal sealed class Credentials
{
    internal readonly Bindable<string> UserName = new Bindable<string>("Username", string.Empty);
    internal readonly Bindable<string> Password = new Bindable<string>("Password", string.Empty);

    /// <summary>The credentials as a URL value: the user name (escaped), ':' and the MD5 of the password in hex.</summary>
    internal string GetValue(HashMode mode) => Uri.EscapeDataString(UserName.Value) + ":" + GetPasswordHash(mode);

    /// <summary>The MD5 of the password in hex.</summary>
    internal string GetPasswordHash(HashMode mode)
    {
        using (MD5 md5 = MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Password.Value))).Replace("-", string.Empty).ToLowerInvariant();
    }
}
