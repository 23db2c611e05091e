/*
 * Runs PipeServiceClient over a real named pipe. One test starts a separate dotnet process serving
 * a unique pipe name, then reads status, flips the youth toggle and reads the status back. The
 * other test points the client at a name no process serves. It checks that connect, status and
 * intent calls all report the service as down.
 */
using System.Diagnostics;

namespace TalbeRia.ControlPanel.Tests;

/// <summary>The panel's pipe client against the service stand-in, started as its own process.</summary>
public sealed class PipeTests
{
    [Fact]
    public async Task StatusAndIntentTravelOverThePipe()
    {
        // A fresh GUID in the pipe name keeps concurrent runs from reaching each other's server.
        var name = "TalbeRia.Test." + Guid.NewGuid().ToString("N");
        var standIn = Path.Combine(AppContext.BaseDirectory, "TalbeRia.ServiceStandIn.dll");
        using var server = Process.Start(new ProcessStartInfo("dotnet", [standIn, name]) { RedirectStandardOutput = true })!;
        try
        {
            using var client = new PipeServiceClient(name);
            var up = false;
            // The new process needs time before its pipe accepts connections, so connecting is
            // retried up to ten times before the test fails.
            for (var tries = 0; tries < 10 && !up; tries++) up = await client.TryConnectAsync(CancellationToken.None);
            Assert.True(up);

            var before = await client.GetStatusAsync(CancellationToken.None);
            Assert.NotNull(before);
            var youthOn = before.Shields.Youth;
            Assert.IsType<IntentReply.Applied>(
                await client.SendAsync(new Intent.SetToggle(ShieldId.Youth, !youthOn), CancellationToken.None));
            var after = await client.GetStatusAsync(CancellationToken.None);
            Assert.Equal(!youthOn, after!.Shields.Youth);
        }
        finally
        {
            // Killing the process in finally stops the server even when an assertion has thrown.
            server.Kill();
        }
    }

    [Fact]
    public async Task AMissingServiceReadsAsDown()
    {
        using var client = new PipeServiceClient("TalbeRia.Test.None." + Guid.NewGuid().ToString("N"));
        Assert.False(await client.TryConnectAsync(CancellationToken.None));
        Assert.Null(await client.GetStatusAsync(CancellationToken.None));
        Assert.IsType<IntentReply.Down>(await client.SendAsync(new Intent.SetOcr(true), CancellationToken.None));
    }
}
