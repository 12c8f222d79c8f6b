using SolneRo.Services;

namespace SolneRo.Tests;

public class FaviconServiceTests
{
    [Fact]
    public void A_sites_icon_is_fetched_from_its_host_and_cached_in_the_data_folder()
    {
        // The service asks the host itself, on the scheme's default port.
        var icon = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
        using var site = new LoopbackServer(icon, port: 80);
        var dir = Directory.CreateTempSubdirectory("solnero-").FullName;
        try
        {
            var path = new FaviconService(dir).TryFetch("http://127.0.0.1/some/page");

            Assert.NotNull(path);
            Assert.StartsWith(Path.Combine(dir, "icons"), path);
            Assert.Equal(icon, File.ReadAllBytes(path));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
