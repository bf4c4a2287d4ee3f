using Jibra.Models;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace Jibra.Services;

// Development states count only in test storage, so license.json cannot be edited past the gate.
public class LocalTrialLicensingService(string? testStoragePath = null, LemonSqueezyLicenseApiClient? apiClient = null) : ILicensingService
{
    private const int TrialDays = 14;
    private static readonly LicenseStatus _active = new(LicenseState.Active, "Licensed.");
    private static readonly LicenseStatus _unreachable = new(LicenseState.Unknown, "The license server cannot be reached.");
    private readonly string _storagePath = Path.Combine(
        testStoragePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jibra"),
        "license.json");
    private readonly LemonSqueezyLicenseApiClient _apiClient = apiClient ?? new LemonSqueezyLicenseApiClient();

    public async Task<LicenseStatus> GetConversionEntitlementAsync()
    {
        var data = Load();
        if (testStoragePath is not null && data.DevelopmentState is { } state)
        {
            return new LicenseStatus(state, $"License test state: {state}.");
        }

        if (data.LicenseKey is null)
        {
            return TrialStatus(data);
        }

        var sinceValidation = DateTimeOffset.UtcNow - data.LastValidatedAt;
        if (sinceValidation < TimeSpan.FromDays(1))
        {
            return _active;
        }

        try
        {
            var response = await _apiClient.ValidateAsync(data.LicenseKey, data.InstanceId);
            if (!response.Valid)
            {
                return new LicenseStatus(LicenseState.Invalid, response.Error ?? "Invalid license key.");
            }

            data.LastValidatedAt = DateTimeOffset.UtcNow;
            Save(data);
            return _active;
        }
        catch (Exception ex) when (IsUnreachable(ex))
        {
            return sinceValidation < TimeSpan.FromDays(7)
                ? new LicenseStatus(LicenseState.OfflineGrace, "Licensed; working offline.")
                : _unreachable;
        }
    }

    public async Task<LicenseStatus> ActivateLicenseKeyAsync(string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return new LicenseStatus(LicenseState.Invalid, "Enter a license key.");
        }

        try
        {
            var response = await _apiClient.ActivateAsync(licenseKey.Trim(), Environment.MachineName);
            if (!response.Activated)
            {
                return new LicenseStatus(LicenseState.Invalid, response.Error ?? "Invalid license key.");
            }

            var data = Load();
            data.LicenseKey = licenseKey.Trim();
            data.InstanceId = response.Instance?.Id;
            data.LastValidatedAt = DateTimeOffset.UtcNow;
            Save(data);
            return _active;
        }
        catch (Exception ex) when (IsUnreachable(ex))
        {
            return _unreachable;
        }
    }

    public async Task<LicenseStatus> DeactivateLicenseAsync()
    {
        var data = Load();
        if (data.LicenseKey is not null)
        {
            try
            {
                await _apiClient.DeactivateAsync(data.LicenseKey, data.InstanceId);
            }
            catch (Exception ex) when (IsUnreachable(ex))
            {
                // The key stays until the server frees its activation.
                return _unreachable;
            }
        }

        data.LicenseKey = data.InstanceId = null;
        data.LastValidatedAt = null;
        Save(data);
        return TrialStatus(data);
    }

    public Task<LicenseStatus> SetDevelopmentStateAsync(LicenseState state)
    {
        if (testStoragePath is not null)
        {
            var data = Load();
            data.DevelopmentState = state;
            Save(data);
        }

        return GetConversionEntitlementAsync();
    }

    private LicenseStatus TrialStatus(LicenseData data)
    {
        if (data.TrialStartedAt is null)
        {
            data.TrialStartedAt = DateTimeOffset.UtcNow;
            Save(data);
        }

        var daysLeft = TrialDays - (DateTimeOffset.UtcNow - data.TrialStartedAt.Value).TotalDays;
        return daysLeft > 0
            ? new LicenseStatus(LicenseState.Trial, $"Trial: {Math.Ceiling(daysLeft)} of {TrialDays} days left.")
            : new LicenseStatus(LicenseState.Expired, "The trial has ended.");
    }

    private static bool IsUnreachable(Exception ex) => ex is HttpRequestException or TaskCanceledException or JsonException;

    private LicenseData Load() =>
        File.Exists(_storagePath) ? JsonSerializer.Deserialize<LicenseData>(File.ReadAllText(_storagePath)) ?? new() : new();

    private void Save(LicenseData data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_storagePath)!);
        File.WriteAllText(_storagePath, JsonSerializer.Serialize(data));
    }

    private sealed class LicenseData
    {
        public DateTimeOffset? TrialStartedAt { get; set; }
        public string? LicenseKey { get; set; }
        public string? InstanceId { get; set; }
        public DateTimeOffset? LastValidatedAt { get; set; }
        public LicenseState? DevelopmentState { get; set; }
    }
}
