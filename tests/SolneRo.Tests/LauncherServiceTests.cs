using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.Tests;

public class LauncherServiceTests
{
    [Fact]
    public void A_launch_that_cannot_start_gives_false_and_the_reason()
    {
        var ok = new LauncherService().Launch(new LauncherItem { Kind = LauncherItemKind.File, Target = "" }, out var error);

        Assert.False(ok);
        Assert.False(string.IsNullOrEmpty(error));
    }
}
