/*
 * Tests how ManifestUpdateService decides whether an update is available, using a local HTTP
 * listener that serves a temporary manifest file. The constructor starts the listener and a
 * serving loop, and each test rewrites the file before it checks for updates. Disposing the class
 * closes the listener, which ends the serving loop.
 */
using Jibra.Models;
using Jibra.Services;
using System.Net;
using System.Net.Sockets;

namespace Jibra.Tests;

public sealed class ManifestUpdateServiceTests : IDisposable
{
    private const string DownloadUrl = "https://downloads.example/jibra.zip";
    private readonly HttpListener _listener = new();
    private readonly string _manifestPath = Path.GetTempFileName();
    /// <summary>
    /// The port is picked here, in a field initializer, so it is known before the constructor
    /// registers the listener prefix.
    /// </summary>
    private readonly Uri _manifestUri = new($"http://127.0.0.1:{FreeLoopbackPort()}/manifest.json");

    public ManifestUpdateServiceTests()
    {
        // GetLeftPart gives only scheme, host and port; HttpListener requires a prefix ending in a
        // slash.
        _listener.Prefixes.Add(_manifestUri.GetLeftPart(UriPartial.Authority) + "/");
        _listener.Start();
        // Not awaited; the loop keeps answering requests for as long as the listener is open.
        _ = ServeManifestAsync();
    }

    public void Dispose() => _listener.Close();

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public async Task ManifestVersionIsComparedWithTheProgramsOwn(int majorVersionsAhead, bool available)
    {
        var current = typeof(ManifestUpdateService).Assembly.GetName().Version!;
        var version = new Version(current.Major + majorVersionsAhead, current.Minor, current.Build, current.Revision);
        // With three dollar signs, single braces stay literal JSON and only triple braces
        // interpolate.
        File.WriteAllText(_manifestPath, $$$"""{"stable": {"version": "{{{version}}}", "downloadUrl": "{{{DownloadUrl}}}"}}""");

        var result = await new ManifestUpdateService("stable", _manifestUri).CheckForUpdatesAsync();

        Assert.Equal(available, result.IsUpdateAvailable);
        Assert.Equal(available ? DownloadUrl : null, result.DownloadUrl);
    }

    [Fact]
    public async Task MissingChannelOrUnreachableServerIsNotAvailable()
    {
        File.WriteAllText(_manifestPath, """{"stable": {"version": "99.0.0"}}""");

        var missing = await new ManifestUpdateService("beta", _manifestUri).CheckForUpdatesAsync();
        // After this, the second check cannot connect to the server at all.
        _listener.Close();
        var unreachable = await new ManifestUpdateService("stable", _manifestUri).CheckForUpdatesAsync();

        Assert.Equal(new UpdateCheckResult(false, "The update manifest has no 'beta' channel.", null), missing);
        Assert.False(unreachable.IsUpdateAvailable);
        Assert.StartsWith("Could not check for updates", unreachable.Message);
    }

    private async Task ServeManifestAsync()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            // Every request gets the file's current bytes, whatever path it asked for.
            context.Response.Close(File.ReadAllBytes(_manifestPath), willBlock: false);
        }
    }

    private static int FreeLoopbackPort()
    {
        // Binding to port 0 lets the OS choose a free port, which is read and then released for
        // the listener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
