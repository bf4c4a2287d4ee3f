namespace Jibra.Models;

public class AppSettings
{
    public HotkeySettings Hotkey { get; set; } = new();
    public bool StartWithWindows { get; set; }
    // Blank means the first and second installed layout.
    public string PrimaryLayout { get; set; } = "";
    public string SecondaryLayout { get; set; } = "";
    public string UpdateChannel { get; set; } = "stable";
    public string? UpdateManifestUrl { get; set; }
}
