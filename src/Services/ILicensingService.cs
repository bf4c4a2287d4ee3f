using Jibra.Models;

namespace Jibra.Services;

public interface ILicensingService
{
    Task<LicenseStatus> GetConversionEntitlementAsync();

    Task<LicenseStatus> ActivateLicenseKeyAsync(string licenseKey);

    Task<LicenseStatus> DeactivateLicenseAsync();

    Task<LicenseStatus> SetDevelopmentStateAsync(LicenseState state);
}

public class PlaceholderLicensingService : ILicensingService
{
    private static readonly Task<LicenseStatus> _notConfigured =
        Task.FromResult(new LicenseStatus(LicenseState.NotConfigured, "Licensing is not configured."));

    public Task<LicenseStatus> GetConversionEntitlementAsync() => _notConfigured;

    public Task<LicenseStatus> ActivateLicenseKeyAsync(string licenseKey) => _notConfigured;

    public Task<LicenseStatus> DeactivateLicenseAsync() => _notConfigured;

    public Task<LicenseStatus> SetDevelopmentStateAsync(LicenseState state) => _notConfigured;
}
