/*
 * Checks how launcher item kinds map to sections, the labels of the three sections in order, and
 * that item ids differ between instances.
 */
using SolneRo.Models;

namespace SolneRo.Tests;

public class ModelTests
{
    [Fact]
    public void Apps_and_files_share_the_file_section_and_each_section_has_its_title()
    {
        // App and File both map to the File section, so apps are listed together with files.
        Assert.Equal(LauncherSection.File, LauncherItemKind.App.Section());
        Assert.Equal(LauncherSection.File, LauncherItemKind.File.Section());
        Assert.Equal(LauncherSection.Folder, LauncherItemKind.Folder.Section());
        Assert.Equal(LauncherSection.Url, LauncherItemKind.Url.Section());
        Assert.Equal(new[] { "파일", "폴더", "웹" },
            new[] { LauncherSection.File, LauncherSection.Folder, LauncherSection.Url }.Select(s => s.Label()));
    }

    [Fact]
    public void Each_new_item_gets_its_own_id()
    {
        Assert.NotEqual(new LauncherItem().Id, new LauncherItem().Id);
    }
}
