using System.Drawing;
using System.Windows.Forms;

namespace Jibra.Services;

public class TrayService : IDisposable
{
    private readonly NotifyIcon _notifyIcon;

    public TrayService(Action showSettings, Action exit)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Settings", null, (_, _) => showSettings());
        menu.Items.Add("Exit", null, (_, _) => exit());
        _notifyIcon = new NotifyIcon { Icon = SystemIcons.Application, Text = "Jibra", ContextMenuStrip = menu };
        _notifyIcon.DoubleClick += (_, _) => showSettings();
    }

    public void Show() => _notifyIcon.Visible = true;

    public void ShowMessage(string title, string text) => _notifyIcon.ShowBalloonTip(5000, title, text, ToolTipIcon.Warning);

    public void Dispose()
    {
        _notifyIcon.Visible = false;
        _notifyIcon.ContextMenuStrip?.Dispose();
        _notifyIcon.Dispose();
    }
}
