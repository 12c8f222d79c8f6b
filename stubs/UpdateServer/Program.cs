/*
 * STAND-IN for SolneRo's update server, so updates can be tried without it. It serves one folder
 * on 127.0.0.1: GET /update.json answers the feed for the newest SolneRo-<version>.zip there (its
 * notes from notes.txt, urgent when a file named "urgent" is present), and GET /<file> serves that
 * file. Usage: dotnet run --project stubs/UpdateServer -- <folder> [port, default 5080], then
 * start SolneRo with SOLNERO_UPDATE_FEED=http://127.0.0.1:<port>/update.json.
 */
using System.Net;
using System.Text.Json;

var folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var prefix = $"http://127.0.0.1:{(args.Length > 1 ? int.Parse(args[1]) : 5080)}/";
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Serving {folder}: feed at {prefix}update.json");

while (true)
{
    var context = await listener.GetContextAsync();
    var name = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/'));
    var path = Path.Combine(folder, name);
    var body = name == "update.json" ? Feed()
        : Path.GetFileName(name) == name && File.Exists(path) ? File.ReadAllBytes(path)
        : null;
    context.Response.StatusCode = body is null ? 404 : 200;
    if (body is not null) await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}

byte[]? Feed()
{
    var newest = Directory.GetFiles(folder, "SolneRo-*.zip")
        .Select(file => (file, version: Version.TryParse(Path.GetFileNameWithoutExtension(file)["SolneRo-".Length..], out var v) ? v : null))
        .Where(entry => entry.version is not null)
        .MaxBy(entry => entry.version);
    if (newest.file is null) return null;
    var notes = Path.Combine(folder, "notes.txt");
    return JsonSerializer.SerializeToUtf8Bytes(new
    {
        version = newest.version!.ToString(),
        urgent = File.Exists(Path.Combine(folder, "urgent")),
        notes = File.Exists(notes) ? File.ReadAllText(notes).Trim() : "",
        url = prefix + Uri.EscapeDataString(Path.GetFileName(newest.file))
    });
}
