using Jibra.Models;
using Jibra.Services;
using Jibra.Stubs;

namespace Jibra.Tests;

public class LicensingTests
{
    private readonly string _licensePath = Path.Combine(TestSupport.UseNewAppDataFolder(), "license.json");

    private static LocalTrialLicensingService CreateService() =>
        new(apiClient: new LemonSqueezyLicenseApiClient(new HttpClient(new LicenseServerStub())));

    private void WriteLicenseFile(int trialDaysAgo, string licenseKey = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_licensePath)!);
        var key = licenseKey == "" ? "" : $",\"LicenseKey\":\"{licenseKey}\"";
        File.WriteAllText(_licensePath, $"{{\"TrialStartedAt\":\"{DateTimeOffset.UtcNow.AddDays(-trialDaysAgo):O}\"{key}}}");
    }

    [Fact]
    public async Task FreshStartIsTrialAndExpiresAfterFourteenDays()
    {
        var status = await CreateService().GetConversionEntitlementAsync();
        Assert.Equal(new LicenseStatus(LicenseState.Trial, "Trial: 14 of 14 days left."), status);

        WriteLicenseFile(15);
        Assert.Equal(LicenseState.Expired, (await CreateService().GetConversionEntitlementAsync()).State);
    }

    [Theory]
    [InlineData("  ", "Enter a license key.")]
    [InlineData("JIBRA-UNKNOWN-KEY", "license_key not found.")]
    public async Task RejectedKeyIsInvalidAndLeavesTheTrial(string key, string message)
    {
        var service = CreateService();

        Assert.Equal(new LicenseStatus(LicenseState.Invalid, message), await service.ActivateLicenseKeyAsync(key));
        Assert.Equal(LicenseState.Trial, (await service.GetConversionEntitlementAsync()).State);
    }

    [Fact]
    public async Task StoredKeyRefusedOnValidationIsInvalidUntilDeactivated()
    {
        WriteLicenseFile(3, "JIBRA-REVOKED");
        var service = CreateService();

        Assert.Equal(new LicenseStatus(LicenseState.Invalid, "license_key not found."), await service.GetConversionEntitlementAsync());
        Assert.Equal(LicenseState.Trial, (await service.DeactivateLicenseAsync()).State);
        Assert.DoesNotContain("JIBRA-REVOKED", File.ReadAllText(_licensePath));
    }

    [Fact]
    public async Task UnreachableServerWithoutRecentValidationIsUnknown()
    {
        WriteLicenseFile(3, "JIBRA-KEY");
        var closedPort = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:1/") };
        var service = new LocalTrialLicensingService(apiClient: new LemonSqueezyLicenseApiClient(closedPort));

        Assert.Equal(LicenseState.Unknown, (await service.GetConversionEntitlementAsync()).State);
    }
}
