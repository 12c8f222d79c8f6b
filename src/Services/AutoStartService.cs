/*
 * Turns start-with-Windows on or off through a per-user Run registry value holding the quoted
 * executable path. IsEnabled reports whether that value is a non-empty string.
 */
using Microsoft.Win32;

namespace SolneRo.Services;

/// <summary>
/// HKCU Run 키로 Windows 부팅 시 자동 실행.
/// </summary>
public sealed class AutoStartService
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "SolneRo";

    private static string ExePath
        => Environment.ProcessPath ?? System.Reflection.Assembly.GetExecutingAssembly().Location;

    public bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, false);
        return (key?.GetValue(ValueName) as string) is { Length: > 0 };
    }

    public void Apply(bool enabled)
    {
        // Opens the key writable, creating it if it is absent.
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, true)
                        ?? Registry.CurrentUser.CreateSubKey(RunKey);
        if (key is null) return;

        if (enabled)
        {
            // The quotes keep a path with spaces as a single command. The value is rewritten on
            // every enabled save, so it always holds the current process path.
            key.SetValue(ValueName, $"\"{ExePath}\"");
        }
        else if (key.GetValue(ValueName) is not null)
        {
            key.DeleteValue(ValueName, throwOnMissingValue: false);
        }
    }
}
