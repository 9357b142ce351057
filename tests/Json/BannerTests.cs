using System;
using Newtonsoft.Json;
using Xunit;

public class BannerTests
{
    /// <summary>
    /// Builds banner JSON whose begin and expiry times are offsets in hours from now, in round-trip
    /// format.
    /// </summary>
    private static Banner Read(double beginsHours, double expiresHours) => JsonConvert.DeserializeObject<Banner>(
        "{\"begins\":\"" + DateTimeOffset.UtcNow.AddHours(beginsHours).ToString("o") + "\",\"expires\":\""
        + DateTimeOffset.UtcNow.AddHours(expiresHours).ToString("o") + "\",\"image\":\"b.png\",\"url\":\"http://127.0.0.1/\"}");

    [Fact]
    public void BannerReadFromJsonIsCurrentOnlyBetweenItsDates()
    {
        Banner banner = Read(-1, 1);
        Assert.Equal("b.png", banner.Image);
        Assert.Equal("http://127.0.0.1/", banner.Url);
        Assert.True(banner.IsCurrent);
        Assert.False(Read(1, 2).IsCurrent);
        Assert.False(Read(-2, -1).IsCurrent);
        // With neither date given, a banner counts as current.
        Assert.True(JsonConvert.DeserializeObject<Banner>("{}").IsCurrent);
    }
}
