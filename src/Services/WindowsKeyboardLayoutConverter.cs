using System.Runtime.InteropServices;

namespace Jibra.Services;

public class WindowsKeyboardLayoutConverter
{
    // Keeps a dead key from bleeding into the next character.
    private const uint DoNotChangeKeyboardState = 0x4;

    public string Convert(string text, string fromId, string toId)
    {
        var from = KeyboardLayoutService.ToHandle(fromId);
        var to = KeyboardLayoutService.ToHandle(toId);
        var buffer = new char[8];
        return string.Concat(text.Select(character =>
        {
            var keyScan = VkKeyScanEx(character, from);
            if (keyScan == -1)
            {
                return character.ToString();
            }

            // The high byte holds Shift, Control and Alt; the same are held in the target layout.
            var keyState = new byte[256];
            keyState[0x10] = (byte)((keyScan >> 8 & 1) * 0x80);
            keyState[0x11] = (byte)((keyScan >> 9 & 1) * 0x80);
            keyState[0x12] = (byte)((keyScan >> 10 & 1) * 0x80);
            var virtualKey = (uint)(keyScan & 0xFF);
            var written = ToUnicodeEx(virtualKey, MapVirtualKeyEx(virtualKey, 0, to), keyState, buffer, buffer.Length, DoNotChangeKeyboardState, to);
            return written > 0 ? new string(buffer, 0, written) : character.ToString();
        }));
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern short VkKeyScanEx(char ch, nint dwhkl);

    [DllImport("user32.dll")]
    private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, nint dwhkl);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out] char[] pwszBuff, int cchBuff, uint wFlags, nint dwhkl);
}
