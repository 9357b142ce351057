/*
 * Checks SettingsFile, a key=value file. Values set on a disposed instance are read back, typed,
 * by a new one, with defaults for missing keys. Decimals round-trip whatever the thread's culture,
 * and an instance made with the third flag true leaves the file as it was.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

public class SettingsFileTests
{
    [Fact]
    public void SavedSettingsReadBackOnNextLoad()
    {
        string path = Path.GetTempFileName();
        // GetTempFileName creates the file; deleting it makes the instance start with no file at
        // all.
        File.Delete(path);
        using (SettingsFile settings = new SettingsFile(path, true))
        {
            settings.SetValue("Volume", 70);
            settings.SetValue("Fullscreen", true);
            settings.SetValue("Skin", "Default");
        }

        SettingsFile loaded = new SettingsFile(path);
        // Each default differs from the stored value, so a pass shows the value was read and
        // converted to the default's type.
        Assert.Equal(70, loaded.GetValue("Volume", 100));
        Assert.True(loaded.GetValue("Fullscreen", false));
        Assert.Equal("Default", loaded.GetValue("Skin", ""));
        File.Delete(path);
    }

    [Fact]
    public void DecimalsReadTheSameUnderAnyCulture()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "Scale=0.5\n");
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE writes one half as "0,5", so the reads and writes under it would differ from the
        // file's dotted form if the culture leaked in.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (SettingsFile settings = new SettingsFile(path))
            {
                Assert.Equal(0.5, settings.GetValue("Scale", 1d));
                settings.SetValue("Scale", 0.25);
            }
            // Reading back under the invariant culture checks that the 0.25 written under de-DE
            // was stored with a dot.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(0.25, new SettingsFile(path).GetValue("Scale", 1d));
        }
        finally
        {
            // The thread's culture is restored even if an assertion fails, so later tests on this
            // thread are unaffected.
            Thread.CurrentThread.CurrentCulture = culture;
            File.Delete(path);
        }
    }

    [Fact]
    public void StringForcedSettingsAreNeverSaved()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "Skin=Default\n");
        // Reading a missing key returns its default, and the file check below shows it is not
        // added.
        SettingsFile settings = new SettingsFile(path, false, true);
        Assert.Equal(1, settings.GetValue("Missing", 1));

        settings.Dispose();
        Assert.Equal("Skin=Default\n", File.ReadAllText(path));
        File.Delete(path);
    }
}
