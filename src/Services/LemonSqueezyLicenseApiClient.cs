using System.Net.Http;
using System.Net.Http.Json;

namespace Jibra.Services;

public record LicenseApiInstance(string Id);

public record LicenseApiResponse(bool Activated, bool Valid, string? Error, LicenseApiInstance? Instance);

public class LemonSqueezyLicenseApiClient
{
    private readonly HttpClient _httpClient;

    public LemonSqueezyLicenseApiClient(HttpClient? httpClient = null)
    {
        _httpClient = httpClient ?? new HttpClient();
        _httpClient.BaseAddress ??= new Uri("https://api.lemonsqueezy.com/");
    }

    public Task<LicenseApiResponse> ActivateAsync(string licenseKey, string instanceName) =>
        PostAsync("activate", licenseKey, "instance_name", instanceName);

    public Task<LicenseApiResponse> ValidateAsync(string licenseKey, string? instanceId) =>
        PostAsync("validate", licenseKey, "instance_id", instanceId);

    public Task<LicenseApiResponse> DeactivateAsync(string licenseKey, string? instanceId) =>
        PostAsync("deactivate", licenseKey, "instance_id", instanceId);

    private async Task<LicenseApiResponse> PostAsync(string action, string licenseKey, string instanceField, string? instanceValue)
    {
        var form = new Dictionary<string, string> { ["license_key"] = licenseKey, [instanceField] = instanceValue ?? "" };
        using var request = new HttpRequestMessage(HttpMethod.Post, $"v1/licenses/{action}") { Content = new FormUrlEncodedContent(form) };
        request.Headers.Accept.ParseAdd("application/json");
        // A refusal comes with a 4xx status and the same JSON, so the body is read whatever the status.
        using var response = await _httpClient.SendAsync(request);
        return await response.Content.ReadFromJsonAsync<LicenseApiResponse>()
            ?? throw new HttpRequestException($"The license server sent no answer to {action}.");
    }
}
