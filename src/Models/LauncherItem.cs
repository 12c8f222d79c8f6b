/*
 * One saved tile: what it opens and where it sits. A new item gets its own Id, which rename,
 * remove, reorder and the favicon download go by; a loaded item keeps the Id it was saved with.
 * Apps and files share the 파일 section, folders and web addresses have their own.
 */
namespace SolneRo.Models;

public enum LauncherItemKind { App, File, Folder, Url }

public enum LauncherSection { File, Folder, Url }

public class LauncherItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Title { get; set; } = "";
    public LauncherItemKind Kind { get; set; }
    public string Target { get; set; } = "";
    /// <summary>Position within its section.</summary>
    public int Order { get; set; }
    /// <summary>A cached icon image (the site's favicon for a web item), or null.</summary>
    public string? IconPath { get; set; }
}

public static class LauncherSectionExtensions
{
    public static LauncherSection Section(this LauncherItemKind kind) => kind switch
    {
        LauncherItemKind.Folder => LauncherSection.Folder,
        LauncherItemKind.Url => LauncherSection.Url,
        _ => LauncherSection.File
    };

    public static string Label(this LauncherSection section) => section switch
    {
        LauncherSection.Folder => "폴더",
        LauncherSection.Url => "웹",
        _ => "파일"
    };
}
