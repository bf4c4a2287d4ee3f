/*
 * Tests that SettingsService falls back to defaults and round-trips saved settings. Each test
 * points the config folder at a fresh temporary directory.
 */
using Jibra.Models;
using Jibra.Services;

namespace Jibra.Tests;

public class SettingsServiceTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    public void MissingOrUnreadableFileGivesDefaults(string? content)
    {
        var folder = TestSupport.UseNewAppDataFolder();
        // A null case writes no file at all, so Load finds nothing.
        if (content is not null)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "settings.json"), content);
        }

        // Both the missing file and the invalid JSON must give the default hotkey.
        Assert.Equal("Control+J", new SettingsService().Load().Hotkey.ToString());
    }

    [Fact]
    public void SaveThenLoadKeepsTheSettings()
    {
        TestSupport.UseNewAppDataFolder();
        new SettingsService().Save(new AppSettings { Hotkey = new HotkeySettings { Modifiers = "Control+Shift", Key = "K" }, PrimaryLayout = "4090409" });

        var loaded = new SettingsService().Load();

        // Modifiers and key are joined by a plus sign.
        Assert.Equal("Control+Shift+K", loaded.Hotkey.ToString());
        Assert.Equal("4090409", loaded.PrimaryLayout);
    }
}
