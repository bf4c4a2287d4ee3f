using Jibra.Models;
using Jibra.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jibra.ViewModels;

public class SettingsViewModel : INotifyPropertyChanged
{
    private readonly SettingsService _settingsService;
    private readonly AutoStartService _autoStartService;
    private readonly HotkeyService? _hotkeyService;
    private readonly ILicensingService _licensingService;
    private readonly IUpdateService? _updateService;
    private string? _downloadUrl;

    public SettingsViewModel(SettingsService settingsService, KeyboardLayoutService keyboardLayoutService, AutoStartService autoStartService,
        HotkeyService? hotkeyService, ILicensingService licensingService, IUpdateService? updateService, bool isLicenseTestMode)
    {
        _settingsService = settingsService;
        _autoStartService = autoStartService;
        _hotkeyService = hotkeyService;
        _licensingService = licensingService;
        _updateService = updateService;
        IsLicenseTestMode = isLicenseTestMode;
        var settings = settingsService.Load();
        HotkeyText = settings.Hotkey.ToString();
        Layouts = keyboardLayoutService.GetInstalledLayouts();
        PrimaryLayout = settings.PrimaryLayout;
        SecondaryLayout = settings.SecondaryLayout;
        StartWithWindows = autoStartService.IsEnabled();
        _ = ShowLicenseStatusAsync(licensingService.GetConversionEntitlementAsync());
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyList<KeyboardLayoutInfo> Layouts { get; }

    public string PrimaryLayout { get; set; }

    public string SecondaryLayout { get; set; }

    public bool StartWithWindows { get; set; }

    public bool IsLicenseTestMode { get; }

    public string LicenseKey { get; set; } = "";

    public string HotkeyText { get; set => Set(ref field, value); }

    public string StatusMessage { get; set => Set(ref field, value); } = "";

    public string LicenseStatusText { get; set => Set(ref field, value); } = "";

    public string UpdateStatusText { get; set => Set(ref field, value); } = "";

    public bool IsUpdateAvailable { get; set => Set(ref field, value); }

    public void Save()
    {
        var parts = HotkeyText.Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2)
        {
            StatusMessage = "Enter the hotkey as modifiers and a key, such as Control+J.";
            return;
        }

        // Loaded afresh to keep the update fields.
        var settings = _settingsService.Load();
        settings.Hotkey = new HotkeySettings { Modifiers = string.Join("+", parts[..^1]), Key = parts[^1] };
        settings.PrimaryLayout = PrimaryLayout ?? "";
        settings.SecondaryLayout = SecondaryLayout ?? "";
        settings.StartWithWindows = StartWithWindows;
        _settingsService.Save(settings);
        _autoStartService.SetEnabled(StartWithWindows);
        StatusMessage = _hotkeyService is null || _hotkeyService.Register(settings.Hotkey)
            ? "Settings saved."
            : $"Settings saved, but the hotkey could not be registered: {_hotkeyService.LastRegisterErrorMessage}";
    }

    public void ResetHotkeyToDefault() => HotkeyText = new HotkeySettings().ToString();

    public void OpenCheckout() => App.OpenExternal(App.CheckoutUrl);

    public Task<LicenseStatus> ActivateLicenseKeyAsync() => ShowLicenseStatusAsync(_licensingService.ActivateLicenseKeyAsync(LicenseKey));

    public Task DeactivateLicenseAsync() => ShowLicenseStatusAsync(_licensingService.DeactivateLicenseAsync());

    public async Task CheckForUpdatesAsync()
    {
        UpdateStatusText = "Checking for updates...";
        var result = await (_updateService ?? new PlaceholderUpdateService(_settingsService.Load().UpdateChannel)).CheckForUpdatesAsync();
        _downloadUrl = result.DownloadUrl;
        IsUpdateAvailable = result.IsUpdateAvailable;
        UpdateStatusText = result.Message;
    }

    public void OpenUpdateDownload() => App.OpenExternal(_downloadUrl);

    public Task SetDevelopmentLicenseStateAsync(LicenseState state) =>
        IsLicenseTestMode ? ShowLicenseStatusAsync(_licensingService.SetDevelopmentStateAsync(state)) : Task.CompletedTask;

    private async Task<LicenseStatus> ShowLicenseStatusAsync(Task<LicenseStatus> request)
    {
        var status = await request;
        LicenseStatusText = status.Message;
        return status;
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
