/*
 * Keeps SolneRo to one running instance per user. The first instance holds a named mutex and, once
 * StartServer is called, listens on a named pipe in the background, raising CommandReceived on the
 * pipe's thread for each line a later launch sends. SendCommand hands one command to the first
 * instance and swallows a failure, since the launching process exits either way.
 */
using System.IO;
using System.IO.Pipes;

namespace SolneRo.Services;

public sealed class SingleInstanceService : IDisposable
{
    private static readonly string Name = "SolneRo_" + Environment.UserName;

    private readonly Mutex _mutex;
    private readonly CancellationTokenSource _stop = new();

    public SingleInstanceService()
    {
        _mutex = new Mutex(true, Name + "_mutex", out var createdNew);
        IsFirstInstance = createdNew;
    }

    public bool IsFirstInstance { get; }

    public event Action<string>? CommandReceived;

    public void StartServer() => Task.Run(ListenAsync);

    private async Task ListenAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(Name + "_pipe", PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(_stop.Token);
                using var reader = new StreamReader(server);
                var command = await reader.ReadLineAsync(_stop.Token);
                if (!string.IsNullOrWhiteSpace(command)) CommandReceived?.Invoke(command.Trim());
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // A client that drops its connection midway; wait for the next one.
            }
        }
    }

    public void SendCommand(string command)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", Name + "_pipe", PipeDirection.Out);
            client.Connect(2000);
            using var writer = new StreamWriter(client);
            writer.WriteLine(command);
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException)
        {
            // The first instance is not listening; this launch simply ends.
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        if (IsFirstInstance) _mutex.ReleaseMutex();
        _mutex.Dispose();
    }
}
