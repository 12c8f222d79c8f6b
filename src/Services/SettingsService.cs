/*
 * Keeps the settings and the launcher items as two JSON files in a per-user data folder
 * (%APPDATA%\SolneRo). A missing or unreadable file gives the defaults or an empty list.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolneRo.Models;

namespace SolneRo.Services;

public sealed class SettingsService
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public SettingsService(string? dataDirectory = null)
    {
        DataDirectory = dataDirectory ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolneRo");
        Directory.CreateDirectory(DataDirectory);
    }

    public string DataDirectory { get; }

    private string SettingsPath => Path.Combine(DataDirectory, "settings.json");
    private string ItemsPath => Path.Combine(DataDirectory, "items.json");

    public AppSettings LoadSettings() => Read<AppSettings>(SettingsPath) ?? new AppSettings();

    public void SaveSettings(AppSettings settings) => Write(SettingsPath, settings);

    public List<LauncherItem> LoadItems() => Read<List<LauncherItem>>(ItemsPath) ?? new List<LauncherItem>();

    public void SaveItems(List<LauncherItem> items) => Write(ItemsPath, items);

    private T? Read<T>(string path) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private void Write<T>(string path, T value)
    {
        File.WriteAllText(path, JsonSerializer.Serialize(value, Json));
    }
}
