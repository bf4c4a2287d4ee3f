using Jibra.Models;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Jibra.Services;

public class KeyboardLayoutService
{
    private const uint WmInputLangChangeRequest = 0x0050;

    public IReadOnlyList<KeyboardLayoutInfo> GetInstalledLayouts()
    {
        var handles = new nint[GetKeyboardLayoutList(0, null)];
        var count = GetKeyboardLayoutList(handles.Length, handles);
        return handles.Take(count).Select(ToInfo).ToList();
    }

    public KeyboardLayoutInfo GetForegroundLayout() =>
        ToInfo(GetKeyboardLayout(GetWindowThreadProcessId(GetForegroundWindow(), 0)));

    public void SwitchForegroundLayout(string id) =>
        PostMessage(GetForegroundWindow(), WmInputLangChangeRequest, 0, ToHandle(id));

    // Ids are the layout handle in hex, so they round-trip through settings.json.
    internal static nint ToHandle(string id) => (nint)long.Parse(id, NumberStyles.HexNumber);

    private static KeyboardLayoutInfo ToInfo(nint handle) =>
        new(handle.ToString("X"), CultureInfo.GetCultureInfo((int)(handle & 0xFFFF)).DisplayName);

    [DllImport("user32.dll")]
    private static extern int GetKeyboardLayoutList(int nBuff, nint[]? lpList);

    [DllImport("user32.dll")]
    private static extern nint GetKeyboardLayout(uint idThread);

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint hWnd, nint lpdwProcessId);

    [DllImport("user32.dll")]
    private static extern bool PostMessage(nint hWnd, uint msg, nint wParam, nint lParam);
}
