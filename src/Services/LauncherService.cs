/*
 * Opens an item's target through the shell: apps and files run with their associated program,
 * folders open in Explorer and web addresses in the default browser. A failure gives false and the
 * reason.
 */
using System.Diagnostics;
using System.IO;
using SolneRo.Models;

namespace SolneRo.Services;

public sealed class LauncherService
{
    public bool Launch(LauncherItem item, out string? error)
    {
        try
        {
            var start = new ProcessStartInfo(item.Target) { UseShellExecute = true };
            // An app starts in its own folder, as a shortcut to it would.
            if (item.Kind == LauncherItemKind.App)
                start.WorkingDirectory = Path.GetDirectoryName(item.Target) ?? "";
            Process.Start(start)?.Dispose();
            error = null;
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }
}
