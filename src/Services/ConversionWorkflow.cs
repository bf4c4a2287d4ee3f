using Jibra.Models;

namespace Jibra.Services;

public class ConversionWorkflow(
    SettingsService settingsService,
    KeyboardLayoutService keyboardLayoutService,
    SelectionService selectionService,
    WindowsKeyboardLayoutConverter converter)
{
    public ConversionResult ConvertSelection()
    {
        var settings = settingsService.Load();
        var installed = keyboardLayoutService.GetInstalledLayouts();
        var primary = string.IsNullOrWhiteSpace(settings.PrimaryLayout) ? installed.ElementAtOrDefault(0)?.Id : settings.PrimaryLayout;
        var secondary = string.IsNullOrWhiteSpace(settings.SecondaryLayout) ? installed.ElementAtOrDefault(1)?.Id : settings.SecondaryLayout;
        if (primary is null || secondary is null)
        {
            return new ConversionResult(false, "Fewer than two keyboard layouts are installed.");
        }

        var text = selectionService.CopySelectedText();
        if (string.IsNullOrEmpty(text))
        {
            return new ConversionResult(false, "No selected text was found.");
        }

        // The text was typed in the active layout, so it is read in the other one.
        var (from, to) = keyboardLayoutService.GetForegroundLayout().Id == secondary ? (secondary, primary) : (primary, secondary);
        selectionService.ReplaceSelectedText(converter.Convert(text, from, to));
        keyboardLayoutService.SwitchForegroundLayout(to);
        return new ConversionResult(true, $"Converted {text.Length} characters from layout {from} to {to}.");
    }
}
