using Jibra.Models;
using System.Net.Http;
using System.Text.Json;

namespace Jibra.Services;

public class ManifestUpdateService(string channel, Uri manifestUri) : IUpdateService
{
    private static readonly HttpClient _httpClient = new();

    public async Task<UpdateCheckResult> CheckForUpdatesAsync()
    {
        try
        {
            using var manifest = JsonDocument.Parse(await _httpClient.GetStringAsync(manifestUri));
            if (!manifest.RootElement.TryGetProperty(channel, out var release))
            {
                return new UpdateCheckResult(false, $"The update manifest has no '{channel}' channel.", null);
            }

            var latest = Version.Parse(release.GetProperty("version").GetString()!);
            var current = typeof(ManifestUpdateService).Assembly.GetName().Version!;
            return latest > current
                ? new UpdateCheckResult(true, $"Jibra {latest} is available.", release.GetProperty("downloadUrl").GetString())
                : new UpdateCheckResult(false, $"Jibra {current} is up to date.", null);
        }
        catch (Exception ex)
        {
            return new UpdateCheckResult(false, $"Could not check for updates: {ex.Message}", null);
        }
    }
}
