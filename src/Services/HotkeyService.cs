using Jibra.Models;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace Jibra.Services;

public class HotkeyService : IDisposable
{
    private const int HotkeyId = 0x4A42;
    private const int WmHotkey = 0x0312;
    private const uint ModNoRepeat = 0x4000;
    private HotkeySettings _hotkey;

    public HotkeyService(HotkeySettings hotkey)
    {
        _hotkey = hotkey;
        // Registered without a window, so WM_HOTKEY arrives as a thread message.
        ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;
    }

    public event EventHandler? HotkeyPressed;

    public int LastRegisterError { get; private set; }

    public string LastRegisterErrorMessage { get; private set; } = "";

    public bool Register(HotkeySettings? hotkey = null)
    {
        _hotkey = hotkey ?? _hotkey;
        UnregisterHotKey(0, HotkeyId);
        // ModifierKeys values equal the MOD_ flags, so a parsed set passes straight through.
        if (!Enum.TryParse<ModifierKeys>(_hotkey.Modifiers.Replace('+', ','), true, out var modifiers)
            || !Enum.TryParse<Key>(_hotkey.Key, true, out var key))
        {
            LastRegisterError = 0;
            LastRegisterErrorMessage = $"'{_hotkey}' does not name known modifiers and a key.";
            return false;
        }

        var registered = RegisterHotKey(0, HotkeyId, ModNoRepeat | (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));
        LastRegisterError = registered ? 0 : Marshal.GetLastWin32Error();
        LastRegisterErrorMessage = registered ? "" : new Win32Exception(LastRegisterError).Message;
        return registered;
    }

    public void Dispose()
    {
        UnregisterHotKey(0, HotkeyId);
        ComponentDispatcher.ThreadPreprocessMessage -= OnThreadPreprocessMessage;
    }

    private void OnThreadPreprocessMessage(ref MSG msg, ref bool handled)
    {
        if (msg.message == WmHotkey && (int)msg.wParam == HotkeyId)
        {
            handled = true;
            HotkeyPressed?.Invoke(this, EventArgs.Empty);
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(nint hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(nint hWnd, int id);
}
