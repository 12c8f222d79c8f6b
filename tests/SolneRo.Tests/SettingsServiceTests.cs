/*
 * Checks that SettingsService round-trips settings and launcher items through its directory and
 * falls back to defaults when the files are missing or unparseable; each test gets its own
 * temporary directory, deleted in Dispose.
 */
using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.Tests;

public class SettingsServiceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance per test, so every test starts from a fresh, empty
    /// directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("solnero-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Settings_and_items_come_back_as_saved()
    {
        var service = new SettingsService(_dir);
        service.SaveSettings(new AppSettings
        {
            Edge = SlideEdge.Bottom,
            PanelRatio = 0.35,
            PanelTitle = "내 패널",
            MonitorDeviceName = @"\\.\DISPLAY2",
            SectionOrder = new() { LauncherSection.Url, LauncherSection.File },
            HotKey = new HotKeyConfig { Modifiers = HotKeyConfig.ModShift | HotKeyConfig.ModWin, VirtualKey = 0x4B, KeyName = "K" }
        });
        var item = new LauncherItem { Title = "메모장", Kind = LauncherItemKind.App, Target = @"C:\Windows\notepad.exe", Order = 2 };
        service.SaveItems(new List<LauncherItem> { item });

        // A second service on the same directory makes the loads read from disk rather than from
        // any state held by the first.
        var reread = new SettingsService(_dir);
        var settings = reread.LoadSettings();
        Assert.Equal(SlideEdge.Bottom, settings.Edge);
        Assert.Equal(0.35, settings.PanelRatio);
        Assert.Equal("내 패널", settings.PanelTitle);
        Assert.Equal(@"\\.\DISPLAY2", settings.MonitorDeviceName);
        Assert.Equal(new[] { LauncherSection.Url, LauncherSection.File }, settings.SectionOrder);
        // The display text lists the modifiers as Shift then Win, followed by the key name.
        Assert.Equal("Shift + Win + K", settings.HotKey.Display);
        Assert.Equal(0x4Bu, settings.HotKey.VirtualKey);

        var loaded = Assert.Single(reread.LoadItems());
        // The id is persisted, not regenerated on load, so the loaded item matches the saved one.
        Assert.Equal(item.Id, loaded.Id);
        Assert.Equal((item.Title, item.Kind, item.Target, item.Order), (loaded.Title, loaded.Kind, loaded.Target, loaded.Order));
    }

    [Fact]
    public void Missing_files_give_defaults_and_an_empty_list()
    {
        // This subdirectory does not exist yet, so neither file can be found.
        var service = new SettingsService(Path.Combine(_dir, "new"));

        Assert.Equal("Ctrl + Alt + Space", service.LoadSettings().HotKey.Display);
        Assert.Empty(service.LoadItems());
    }

    [Fact]
    public void Broken_files_give_defaults_and_an_empty_list()
    {
        // Truncated JSON in both files, under the file names the service reads.
        File.WriteAllText(Path.Combine(_dir, "settings.json"), "{ \"PanelRatio\": ");
        File.WriteAllText(Path.Combine(_dir, "items.json"), "[{]");
        var service = new SettingsService(_dir);

        Assert.Equal(new AppSettings().PanelRatio, service.LoadSettings().PanelRatio);
        Assert.Empty(service.LoadItems());
    }
}
