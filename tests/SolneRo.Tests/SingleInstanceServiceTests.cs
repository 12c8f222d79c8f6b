/*
 * Checks that a second SingleInstanceService sees the first one already running and hands it a
 * command string, which the first raises through CommandReceived.
 */
using SolneRo.Services;

namespace SolneRo.Tests;

public class SingleInstanceServiceTests
{
    [Fact]
    public void A_second_instance_forwards_its_command_to_the_first()
    {
        using var first = new SingleInstanceService();
        string? received = null;
        using var arrived = new ManualResetEventSlim();
        first.CommandReceived += command => { received = command; arrived.Set(); };
        first.StartServer();

        using (var second = new SingleInstanceService())
        {
            Assert.True(first.IsFirstInstance);
            Assert.False(second.IsFirstInstance);
            second.SendCommand("--settings");
        }

        // Delivery is asynchronous, so the test waits on the event for up to ten seconds.
        Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal("--settings", received);
    }
}
