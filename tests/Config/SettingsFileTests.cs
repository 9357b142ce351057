using System.IO;
using Xunit;

public class SettingsFileTests
{
    [Fact]
    public void SavedSettingsReadBackOnNextLoad()
    {
        string path = Path.GetTempFileName();
        File.Delete(path);
        using (SettingsFile settings = new SettingsFile(path, true))
        {
            settings.SetValue("Volume", 70);
            settings.SetValue("Fullscreen", true);
            settings.SetValue("Skin", "Default");
        }

        SettingsFile loaded = new SettingsFile(path);
        Assert.Equal(70, loaded.GetValue("Volume", 100));
        Assert.True(loaded.GetValue("Fullscreen", false));
        Assert.Equal("Default", loaded.GetValue("Skin", ""));
        File.Delete(path);
    }
}
