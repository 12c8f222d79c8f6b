/*
 * Downloads a site's icon for a URL, first from the host's own /favicon.ico and then from a public
 * favicon service. The bytes are written to a per-host file in an icons folder under the data
 * directory. TryFetch blocks on each request, with a four-second timeout, and returns the saved
 * path or null; every failure becomes null.
 */
using System.IO;
using System.Net.Http;

namespace SolneRo.Services;

/// <summary>
/// URL 즐겨찾기의 파비콘을 받아 데이터 폴더의 icons 에 캐시한다.
/// Windows는 http URL을 셸에 넘기면 항상 기본 브라우저를 열기 때문에, 원본 URL과 별개로
/// 슬라이더에 보이는 아이콘만 사이트 파비콘으로 바꾼다. 우선순위:
/// 사이트 호스트의 /favicon.ico → 구글 S2(폴백). 둘 다 실패하면 호출부에서 글리프 아이콘을 유지한다.
/// </summary>
public sealed class FaviconService
{
    private readonly string _iconDir;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(4) };

    public FaviconService(string dataDirectory)
    {
        _iconDir = Path.Combine(dataDirectory, "icons");
        Directory.CreateDirectory(_iconDir);
    }

    /// <summary>성공하면 캐시된 PNG 경로, 실패하면 null. 차단/지연 시 앱이 멈추지 않도록 짧은 타임아웃으로 시도한다.</summary>
    public string? TryFetch(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
        var host = uri.Host;
        if (string.IsNullOrEmpty(host)) return null;

        // Only the host is used, so all URLs on one host share one cached file. The second request
        // is made only when the first returns nothing, and it always uses https.
        var data = Download($"{uri.Scheme}://{host}/favicon.ico")
                   ?? Download($"https://www.google.com/s2/favicons?sz=64&domain={host}");
        // Responses under 100 bytes count as failure, and nothing is written.
        if (data is null || data.Length < 100) return null;

        try
        {
            var path = Path.Combine(_iconDir, SafeName(host) + ".ico.png");
            File.WriteAllBytes(path, data);
            return path;
        }
        catch { return null; }
    }

    private byte[]? Download(string endpoint)
    {
        try
        {
            var data = _http.GetByteArrayAsync(endpoint).GetAwaiter().GetResult();
            return data.Length > 0 ? data : null;
        }
        catch { return null; }
    }

    private static string SafeName(string host)
    {
        // Characters that are invalid in file names become underscores.
        foreach (var c in Path.GetInvalidFileNameChars()) host = host.Replace(c, '_');
        return host;
    }
}
