/*
 * A global hotkey as RegisterHotKey takes it: the MOD_* flags and the virtual-key code, with the
 * key's name kept beside them so the combination can be shown without WPF. The default is
 * Ctrl + Alt + Space.
 */
using System.Text.Json.Serialization;

namespace SolneRo.Models;

public class HotKeyConfig
{
    public const uint ModAlt = 0x1, ModControl = 0x2, ModShift = 0x4, ModWin = 0x8;

    public uint Modifiers { get; set; } = ModControl | ModAlt;
    public uint VirtualKey { get; set; } = 0x20;
    public string KeyName { get; set; } = "Space";

    /// <summary>e.g. "Ctrl + Alt + Space".</summary>
    [JsonIgnore]
    public string Display
    {
        get
        {
            var parts = new List<string>();
            if ((Modifiers & ModControl) != 0) parts.Add("Ctrl");
            if ((Modifiers & ModAlt) != 0) parts.Add("Alt");
            if ((Modifiers & ModShift) != 0) parts.Add("Shift");
            if ((Modifiers & ModWin) != 0) parts.Add("Win");
            parts.Add(KeyName);
            return string.Join(" + ", parts);
        }
    }
}
