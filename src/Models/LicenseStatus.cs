namespace Jibra.Models;

public enum LicenseState
{
    NotConfigured,
    Trial,
    Active,
    Licensed,
    OfflineGrace,
    PendingActivation,
    Expired,
    Invalid,
    Unknown
}

public record LicenseStatus(LicenseState State, string Message);
