/*
 * Serves one fixed byte body to every HTTP request on a loopback port, so HTTP code can be tested
 * without a network; the constructor starts the listener and a background answer loop, and
 * disposing closes the listener.
 */
using System.Net;
using System.Net.Sockets;

namespace SolneRo.Tests;

/// <summary>Answers every request on 127.0.0.1 with one fixed body, for the HTTP clients under test.</summary>
internal sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LoopbackServer(byte[] body, int port = 0)
    {
        if (port == 0)
        {
            // Port 0 makes the OS pick a free port; the probe is stopped so HttpListener can then
            // bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    public string Url { get; }

    public void Dispose() => _listener.Close();
}
