/*
 * Checks UpdateService.CheckAsync against a feed served by LoopbackServer, with the feed URL set
 * through an environment variable: a newer version yields its details, while an equal or older
 * version, a non-JSON body or a closed port yields null.
 */
using System.Text;
using SolneRo.Services;

namespace SolneRo.Tests;

public class UpdateServiceTests
{
    private static async Task<UpdateInfo?> CheckAgainst(string feed)
    {
        using var server = new LoopbackServer(Encoding.UTF8.GetBytes(feed));
        // The environment variable is process-wide, so it points CheckAsync at the local server.
        Environment.SetEnvironmentVariable("SOLNERO_UPDATE_FEED", server.Url + "update.json");
        return await UpdateService.CheckAsync();
    }

    [Fact]
    public async Task A_newer_version_gives_its_notes_and_urgency()
    {
        // 1.0.10 is newer than this build's 1.0.2 only when compared as a version, not as text.
        var info = await CheckAgainst("""{ "version": "1.0.10", "urgent": true, "notes": "Fix A, Fix B", "url": "http://127.0.0.1/p.zip" }""");

        Assert.NotNull(info);
        Assert.Equal("1.0.10", info.Version);
        Assert.True(info.IsUrgent);
        Assert.Equal("Fix A, Fix B", info.Notes);
        Assert.Equal("http://127.0.0.1/p.zip", info.PackageUrl);
    }

    [Theory]
    [InlineData("1.0.2")]
    [InlineData("0.9.9")]
    public async Task The_same_or_an_older_version_gives_null(string version)
    {
        // Urgent is true here as well, so the null result depends on the version alone.
        Assert.Null(await CheckAgainst($$"""{ "version": "{{version}}", "urgent": true, "notes": "", "url": "" }"""));
    }

    [Fact]
    public async Task A_broken_or_unreachable_feed_gives_null()
    {
        Assert.Null(await CheckAgainst("<html>not a feed</html>"));

        // The server is disposed before the check, so its port is closed and the request cannot
        // connect.
        var gone = new LoopbackServer(Array.Empty<byte>());
        gone.Dispose();
        Environment.SetEnvironmentVariable("SOLNERO_UPDATE_FEED", gone.Url + "update.json");
        Assert.Null(await UpdateService.CheckAsync());
    }
}
