namespace Jibra.Models;

public class HotkeySettings
{
    public string Modifiers { get; set; } = "Control";
    public string Key { get; set; } = "J";

    public override string ToString() => $"{Modifiers}+{Key}";
}
