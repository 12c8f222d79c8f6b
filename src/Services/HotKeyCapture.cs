/*
 * Turns a key press in the settings window's hotkey box into a HotKeyConfig: the held modifiers as
 * MOD_* flags, the key's virtual-key code and name. While only modifier keys are down there is no
 * combination yet, so it gives null.
 */
using System.Windows.Input;
using SolneRo.Models;

namespace SolneRo.Services;

public static class HotKeyCapture
{
    public static HotKeyConfig? FromInput(Key key, ModifierKeys modifiers)
    {
        if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
            or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
            return null;

        uint mods = 0;
        if (modifiers.HasFlag(ModifierKeys.Control)) mods |= HotKeyConfig.ModControl;
        if (modifiers.HasFlag(ModifierKeys.Alt)) mods |= HotKeyConfig.ModAlt;
        if (modifiers.HasFlag(ModifierKeys.Shift)) mods |= HotKeyConfig.ModShift;
        if (modifiers.HasFlag(ModifierKeys.Windows)) mods |= HotKeyConfig.ModWin;

        return new HotKeyConfig
        {
            Modifiers = mods,
            VirtualKey = (uint)KeyInterop.VirtualKeyFromKey(key),
            KeyName = key.ToString()
        };
    }
}
