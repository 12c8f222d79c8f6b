/*
 * Registers one system-wide hotkey on a window and raises Pressed when Windows posts WM_HOTKEY for
 * it. Register swaps the registration on the attached window; both it and Attach report whether
 * Windows accepted the combination (another app may already hold it).
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using SolneRo.Models;

namespace SolneRo.Services;

public sealed class GlobalHotKeyService : IDisposable
{
    private const int HotKeyId = 0x5A11;
    private const int WM_HOTKEY = 0x0312;
    private const uint MOD_NOREPEAT = 0x4000;

    private HwndSource? _source;
    private bool _registered;

    public event Action? Pressed;

    public bool Attach(IntPtr hwnd, HotKeyConfig config)
    {
        _source = HwndSource.FromHwnd(hwnd);
        _source?.AddHook(WndProc);
        return Register(config);
    }

    public bool Register(HotKeyConfig config)
    {
        if (_source is null) return false;
        Unregister();
        _registered = RegisterHotKey(_source.Handle, HotKeyId, config.Modifiers | MOD_NOREPEAT, config.VirtualKey);
        return _registered;
    }

    private void Unregister()
    {
        if (_registered && _source is not null) UnregisterHotKey(_source.Handle, HotKeyId);
        _registered = false;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
        {
            Pressed?.Invoke();
            handled = true;
        }
        return IntPtr.Zero;
    }

    public void Dispose()
    {
        Unregister();
        _source?.RemoveHook(WndProc);
        _source = null;
    }

    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
