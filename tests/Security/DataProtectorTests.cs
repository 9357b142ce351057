/*
 * Checks how DataProtector fails where the system cipher library can't be loaded: both directions
 * wrap the failure in a plain Exception, while a string that isn't base64 throws FormatException
 * unwrapped.
 */
using System;
using Xunit;

public class DataProtectorTests
{
    [Fact]
    public void WithoutTheSystemCipherProtectingReportsTheCauseInside()
    {
        Exception e = Assert.Throws<Exception>(() => DataProtector.Protect("secret"));
        Assert.Equal("The operating system was unable to encrypt this data.", e.Message);
        Assert.IsType<DllNotFoundException>(e.InnerException);

        string description;
        e = Assert.Throws<Exception>(() => DataProtector.Unprotect(new byte[] { 1, 2 }, null, out description));
        Assert.Equal("The operating system was unable to decrypt this data.", e.Message);
        Assert.Throws<FormatException>(() => DataProtector.Unprotect("not base64!", null, out description));
    }
}
