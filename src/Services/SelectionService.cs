using System.Runtime.InteropServices;
using System.Windows;

namespace Jibra.Services;

public class SelectionService
{
    private const byte VkControl = 0x11;
    private const byte VkC = 0x43;
    private const byte VkV = 0x56;
    private const uint KeyEventKeyUp = 0x2;
    // Shift, Control, Alt and both Windows keys.
    private static readonly byte[] _modifierKeys = [0x10, VkControl, 0x12, 0x5B, 0x5C];
    private string? _savedClipboardText;

    public string? CopySelectedText()
    {
        _savedClipboardText = Clipboard.ContainsText() ? Clipboard.GetText() : null;
        Clipboard.Clear();
        // The hotkey's modifiers are still held and would turn Control+C into another shortcut.
        foreach (var key in _modifierKeys.Where(key => GetAsyncKeyState(key) < 0))
        {
            keybd_event(key, 0, KeyEventKeyUp, 0);
        }

        PressWithControl(VkC);
        for (var attempt = 0; attempt < 20 && !Clipboard.ContainsText(); attempt++)
        {
            Thread.Sleep(25);
        }

        var text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
        if (text is null)
        {
            RestoreClipboard();
        }

        return text;
    }

    public void ReplaceSelectedText(string text)
    {
        Clipboard.SetText(text);
        PressWithControl(VkV);
        // Restoring too early would paste the user's old text.
        Thread.Sleep(200);
        RestoreClipboard();
    }

    private void RestoreClipboard()
    {
        if (_savedClipboardText is not null)
        {
            Clipboard.SetText(_savedClipboardText);
        }
    }

    private static void PressWithControl(byte key)
    {
        keybd_event(VkControl, 0, 0, 0);
        keybd_event(key, 0, 0, 0);
        keybd_event(key, 0, KeyEventKeyUp, 0);
        keybd_event(VkControl, 0, KeyEventKeyUp, 0);
    }

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, nuint dwExtraInfo);
}
