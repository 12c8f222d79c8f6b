/*
 * The notification-area icon. A left click asks for the panel; the right-click menu asks for the
 * panel, the settings window, an update check or exit. The app answers these events, and shows
 * its messages as balloons through ShowBalloon.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SolneRo.Services;

public sealed class TrayIconService : IDisposable
{
    private readonly NotifyIcon _icon;

    public event Action? ToggleRequested;
    public event Action? SettingsRequested;
    public event Action? UpdateCheckRequested;
    public event Action? ExitRequested;

    public TrayIconService()
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("패널 열기/닫기", null, (_, _) => ToggleRequested?.Invoke());
        menu.Items.Add("설정", null, (_, _) => SettingsRequested?.Invoke());
        menu.Items.Add("업데이트 확인", null, (_, _) => UpdateCheckRequested?.Invoke());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("종료", null, (_, _) => ExitRequested?.Invoke());

        _icon = new NotifyIcon
        {
            Text = "SolneRo",
            Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath!) ?? SystemIcons.Application,
            ContextMenuStrip = menu,
            Visible = true
        };
        _icon.MouseClick += (_, e) =>
        {
            if (e.Button == MouseButtons.Left) ToggleRequested?.Invoke();
        };
    }

    public void ShowBalloon(string title, string text)
        => _icon.ShowBalloonTip(3000, title, text, ToolTipIcon.Info);

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.ContextMenuStrip?.Dispose();
        _icon.Dispose();
    }
}
