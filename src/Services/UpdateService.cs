/*
 * Checks the update feed and installs a newer version. The feed is JSON:
 *   { "version": "1.0.3", "urgent": false, "notes": "...", "url": "<package .zip>" }
 * read from SOLNERO_UPDATE_FEED when that is set, else from the download host. CheckAsync gives
 * the feed's entry only when its version is newer than this build, and null otherwise or on any
 * failure. DownloadAndRelaunchAsync downloads and unpacks the package, then starts a small updater
 * script that waits for this process to end, copies the files over the install folder and starts
 * the app again with --updated, or with --update-failed when the copy fails; a failed download
 * throws.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolneRo.Services;

public sealed class UpdateInfo
{
    public string Version { get; set; } = "";
    [JsonPropertyName("urgent")]
    public bool IsUrgent { get; set; }
    public string Notes { get; set; } = "";
    [JsonPropertyName("url")]
    public string PackageUrl { get; set; } = "";
}

public static class UpdateService
{
    private const string DefaultFeedUrl = "https://downloads.example/solnero/update.json";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    public static string CurrentVersion
        => typeof(UpdateService).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    private static string FeedUrl
        => Environment.GetEnvironmentVariable("SOLNERO_UPDATE_FEED") is { Length: > 0 } url ? url : DefaultFeedUrl;

    public static async Task<UpdateInfo?> CheckAsync()
    {
        try
        {
            var info = JsonSerializer.Deserialize<UpdateInfo>(await Http.GetStringAsync(FeedUrl), Json);
            if (info is null || !System.Version.TryParse(info.Version.TrimStart('v'), out var latest)) return null;
            return latest > System.Version.Parse(CurrentVersion) ? info : null;
        }
        catch
        {
            return null;
        }
    }

    public static async Task DownloadAndRelaunchAsync(UpdateInfo info, IProgress<double> progress)
    {
        var work = Path.Combine(Path.GetTempPath(), "SolneRo-update");
        if (Directory.Exists(work)) Directory.Delete(work, true);
        var files = Path.Combine(work, "files");
        Directory.CreateDirectory(files);

        var package = Path.Combine(work, "package.zip");
        await DownloadAsync(info.PackageUrl, package, progress);
        ZipFile.ExtractToDirectory(package, files);

        var exe = Environment.ProcessPath!;
        var installDir = AppContext.BaseDirectory.TrimEnd('\\');
        var pid = Environment.ProcessId;
        var script = Path.Combine(work, "update.cmd");
        File.WriteAllText(script, $"""
            @echo off
            chcp 65001 >nul
            :wait
            tasklist /FI "PID eq {pid}" | find "{pid}" >nul && (timeout /t 1 /nobreak >nul & goto wait)
            robocopy "{files}" "{installDir}" /E /R:3 /W:1 >nul
            if errorlevel 8 (start "" "{exe}" --update-failed) else (start "" "{exe}" --updated)
            """, new UTF8Encoding(false));
        Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{script}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true
        });
        System.Windows.Application.Current.Shutdown();
    }

    private static async Task DownloadAsync(string url, string path, IProgress<double> progress)
    {
        using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        var total = response.Content.Headers.ContentLength ?? 0;
        await using var source = await response.Content.ReadAsStreamAsync();
        await using var target = File.Create(path);
        var buffer = new byte[81920];
        long done = 0;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read));
            done += read;
            if (total > 0) progress.Report((double)done / total);
        }
        progress.Report(1);
    }
}
