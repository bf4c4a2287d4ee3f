/*
 * Runs the tray app's lifetime. Startup takes a per-session named mutex so only one instance runs,
 * builds the settings, layout, conversion, update and licensing services, registers the global
 * hotkey and shows the tray icon. Each hotkey press asks the licensing service for an entitlement
 * first, and runs the conversion workflow only if that passes. A blocked press shows a license
 * window that stays muted for five minutes after it closes. The settings, startup-status and
 * license windows are each kept to one instance by fields that are cleared on Closed.
 */
using Jibra.Models;
using Jibra.Services;
using Jibra.ViewModels;
using Jibra.Views;
using System.IO;
using System.Windows;

namespace Jibra;

public partial class App : Application
{
    /// <summary>
    /// The Local\ prefix scopes the mutex to the current user session, so each session can run one
    /// instance.
    /// </summary>
    private const string SingleInstanceMutexName = @"Local\Jibra.SingleInstance";
    internal const string CheckoutUrl = "https://store.example/checkout/buy/CHECKOUT_ID_PLACEHOLDER";

    /// <summary>
    /// Created with initiallyOwned true, and _ownsSingleInstanceMutex records whether this process
    /// got ownership. OnExit checks it before ReleaseMutex, because releasing a mutex the thread
    /// does not own throws.
    /// </summary>
    private Mutex? _singleInstanceMutex;
    private bool _ownsSingleInstanceMutex;
    private SettingsService? _settingsService;
    private KeyboardLayoutService? _keyboardLayoutService;
    private AutoStartService? _autoStartService;
    private HotkeyService? _hotkeyService;
    private TrayService? _trayService;
    private ConversionWorkflow? _conversionWorkflow;
    private WindowsKeyboardLayoutConverter? _converter;
    private IUpdateService? _updateService;
    private ILicensingService? _licensingService;
    private SettingsWindow? _settingsWindow;
    private StartupStatusWindow? _startupStatusWindow;
    private LicenseRequiredWindow? _licenseRequiredWindow;
    /// <summary>
    /// MinValue means no suppression. The first close of the license window sets this to a time
    /// five minutes ahead.
    /// </summary>
    private DateTimeOffset _licenseRequiredSuppressedUntil = DateTimeOffset.MinValue;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Setting Handled stops the dispatcher from ending the app on UI-thread exceptions. The
        // handler stays attached for the whole run, not only during startup.
        DispatcherUnhandledException += (_, args) =>
        {
            AppLogger.Error(args.Exception, "Unhandled dispatcher exception.");
            MessageBox.Show(args.Exception.Message, "Jibra startup error", MessageBoxButton.OK, MessageBoxImage.Error);
            args.Handled = true;
        };

        // Exceptions from other threads can only be logged here, because the runtime still
        // terminates the process afterwards.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ex)
            {
                AppLogger.Error(ex, "Unhandled app domain exception.");
            }
        };

        try
        {
            // Closing the status, settings or license window must not end the app. Only an
            // explicit Shutdown from the tray or from the error paths does.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            AppLogger.Info("Jibra starting.");
            _singleInstanceMutex = new Mutex(true, SingleInstanceMutexName, out _ownsSingleInstanceMutex);
            if (!_ownsSingleInstanceMutex)
            {
                AppLogger.Info("Another Jibra instance is already running. Exiting duplicate instance.");
                // A duplicate started with --background or --startup exits silently. A manual
                // launch is told why nothing opened.
                if (ShouldShowStartupStatusWindow(e.Args))
                {
                    MessageBox.Show(
                        "Jibra is already running. Use the tray icon to open Settings, or quit the running app before starting another copy.",
                        "Jibra is already running",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }

                Shutdown();
                return;
            }

            _settingsService = new SettingsService();
            _keyboardLayoutService = new KeyboardLayoutService();
            _autoStartService = new AutoStartService();
            _converter = new WindowsKeyboardLayoutConverter();
            _conversionWorkflow = new ConversionWorkflow(_settingsService, _keyboardLayoutService, new SelectionService(), _converter);
            // The stored StartWithWindows flag is replaced with what the auto-start service
            // reports, then saved back.
            var settings = _settingsService.Load();
            settings.StartWithWindows = _autoStartService.IsEnabled();
            _settingsService.Save(settings);

            _updateService = CreateUpdateService(settings);
            // IsLicenseTestModeEnabled returns false for any arguments, so the storage path below
            // stays null. A --license-test-mode flag or JIBRA_LICENSE_TEST_MODE=1 only produces
            // the log line.
            var testLicenseMode = IsLicenseTestModeEnabled(e.Args);
            if (HasLicenseTestModeRequest(e.Args))
            {
                AppLogger.Info("License test mode was requested but is not available in this build.");
            }

            var licenseTestStoragePath = testLicenseMode
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jibra", "license-test")
                : null;
            _licensingService = new LocalTrialLicensingService(
                licenseTestStoragePath,
                apiClient: new LemonSqueezyLicenseApiClient());
            if (testLicenseMode)
            {
                AppLogger.Info("License test mode enabled.");
            }

            _hotkeyService = new HotkeyService(settings.Hotkey);
            _hotkeyService.HotkeyPressed += OnHotkeyPressed;

            // A false return is reported after the tray icon is shown, because the message is
            // delivered as a tray balloon.
            var registered = _hotkeyService.Register();
            // Tray actions are passed as delegates. The second is Application.Shutdown, which
            // leads to OnExit.
            _trayService = new TrayService(ShowSettingsWindow, Shutdown);
            _trayService.Show();

            if (!registered)
            {
                _trayService.ShowMessage(
                    "Jibra",
                    $"Hotkey could not be registered. Error {_hotkeyService.LastRegisterError}: {_hotkeyService.LastRegisterErrorMessage}");
            }

            if (ShouldShowStartupStatusWindow(e.Args))
            {
                ShowStartupStatusWindow();
            }
        }
        catch (Exception ex)
        {
            // Any startup failure is logged and shown with the log file path, then the app shuts
            // down. OnExit still runs, and its null-conditional calls cope with services that were
            // never created.
            AppLogger.Error(ex, "Startup failed.");
            MessageBox.Show(
                $"{ex.Message}{Environment.NewLine}{Environment.NewLine}Log: {Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jibra", "logs", "jibra.log")}",
                "Jibra startup error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Shutdown();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Any of these may be null if startup returned early or failed partway.
        _hotkeyService?.Dispose();
        _trayService?.Dispose();
        if (_ownsSingleInstanceMutex)
        {
            _singleInstanceMutex?.ReleaseMutex();
        }

        _singleInstanceMutex?.Dispose();
        AppLogger.Info("Jibra exiting.");
        AppLogger.Shutdown();
        base.OnExit(e);
    }

    /// <summary>
    /// The event handler signature forces async void. ConfigureAwait(true) keeps the continuation
    /// on the UI thread, where the license and settings windows are created.
    /// </summary>
    private async void OnHotkeyPressed(object? sender, EventArgs e)
    {
        await RunConversionAsync().ConfigureAwait(true);
    }

    private async Task RunConversionAsync()
    {
        // The entitlement check comes first, so a blocked state never reaches the conversion
        // workflow.
        if (!await CanRunConversionAsync())
        {
            return;
        }

        // This is null only when the workflow was never built, and in that case nothing is logged.
        var result = _conversionWorkflow?.ConvertSelection();
        if (result is null)
        {
            return;
        }

        AppLogger.Info($"Conversion result: Success={result.Success}; Message={result.Message}");
    }

    private async Task<bool> CanRunConversionAsync()
    {
        // Without a licensing service, conversions are allowed.
        if (_licensingService is null)
        {
            return true;
        }

        var status = await _licensingService.GetConversionEntitlementAsync().ConfigureAwait(true);
        // Trial, Active and OfflineGrace allow conversion. Every other state logs, shows the
        // license window and refuses.
        if (status.State is LicenseState.Trial or LicenseState.Active or LicenseState.OfflineGrace)
        {
            return true;
        }

        AppLogger.Info($"Conversion blocked by license state: {status.State}; Message={status.Message}");
        ShowLicenseRequiredWindow(status);
        return false;
    }

    private void ShowSettingsWindow()
    {
        // Settings cannot open until the core services exist. The hotkey and update services may
        // be null and are passed as they are, while a missing licensing service is replaced with a
        // placeholder.
        if (_settingsService is null || _keyboardLayoutService is null || _autoStartService is null)
        {
            return;
        }

        // An open window is brought forward instead of opening a second one.
        if (_settingsWindow is { IsVisible: true })
        {
            _settingsWindow.Activate();
            return;
        }

        var viewModel = new SettingsViewModel(
            _settingsService,
            _keyboardLayoutService,
            _autoStartService,
            _hotkeyService,
            _licensingService ?? new PlaceholderLicensingService(),
            _updateService,
            IsLicenseTestModeEnabled(Environment.GetCommandLineArgs()));
        _settingsWindow = new SettingsWindow { DataContext = viewModel };
        // Clearing the field on close lets the next call build a fresh view model from current
        // settings.
        _settingsWindow.Closed += (_, _) => _settingsWindow = null;
        _settingsWindow.Show();
        _settingsWindow.Activate();
    }

    private void ShowStartupStatusWindow()
    {
        if (_startupStatusWindow is { IsVisible: true })
        {
            _startupStatusWindow.Activate();
            return;
        }

        // The hotkey is read from saved settings each time the window is shown. Control+J appears
        // only when the settings service is null.
        var hotkeyText = _settingsService?.Load().Hotkey.ToString() ?? "Control+J";
        _startupStatusWindow = new StartupStatusWindow(ShowSettingsWindow, hotkeyText);
        _startupStatusWindow.Closed += (_, _) => _startupStatusWindow = null;
        _startupStatusWindow.Show();
        _startupStatusWindow.Activate();
    }

    private void ShowLicenseRequiredWindow(LicenseStatus status)
    {
        // For five minutes after the window closes, blocked presses show nothing. The conversion
        // is still refused, just silently.
        if (DateTimeOffset.Now < _licenseRequiredSuppressedUntil)
        {
            return;
        }

        if (_licenseRequiredWindow is { IsVisible: true })
        {
            _licenseRequiredWindow.Activate();
            return;
        }

        var message = GetLicenseRequiredMessage(status);
        _licenseRequiredWindow = new LicenseRequiredWindow(message);
        // The window closes itself after raising either event, so the Closed handler below starts
        // the five-minute suppression after Buy, Enter license or Close alike.
        _licenseRequiredWindow.BuyRequested += (_, _) => OpenExternal(CheckoutUrl);
        _licenseRequiredWindow.EnterLicenseRequested += (_, _) => ShowSettingsWindow();
        _licenseRequiredWindow.Closed += (_, _) =>
        {
            _licenseRequiredWindow = null;
            _licenseRequiredSuppressedUntil = DateTimeOffset.Now.AddMinutes(5);
        };
        _licenseRequiredWindow.Show();
        _licenseRequiredWindow.Activate();
    }

    private static string GetLicenseRequiredMessage(LicenseStatus status)
    {
        // Any state without its own case falls through to the generic buy-or-enter message.
        return status.State switch
        {
            LicenseState.Expired => "Your Jibra trial has ended. Please buy a license key to continue.",
            LicenseState.Invalid => "Jibra could not verify your license. Please enter a valid license key to continue.",
            LicenseState.Unknown => "Jibra could not verify your license right now. Please connect to the internet or enter a valid license key.",
            LicenseState.PendingActivation => "Your license key has not been activated yet. Please activate it to continue.",
            _ => "Please buy a Jibra license key or enter an existing license key to continue."
        };
    }

    /// <summary>
    /// Blank targets are ignored. UseShellExecute true makes the shell open a URL with its default
    /// handler rather than treating it as an executable.
    /// </summary>
    internal static void OpenExternal(string? target)
    {
        if (string.IsNullOrWhiteSpace(target))
        {
            return;
        }

        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = target,
            UseShellExecute = true
        });
    }

    private static IUpdateService CreateUpdateService(AppSettings settings)
    {
        // The environment variable overrides the saved manifest URL. If the chosen value is blank
        // or relative, TryCreate with UriKind.Absolute fails and a placeholder update service is
        // returned.
        var manifestUrl = Environment.GetEnvironmentVariable("JIBRA_UPDATE_MANIFEST_URL");
        if (string.IsNullOrWhiteSpace(manifestUrl))
        {
            manifestUrl = settings.UpdateManifestUrl;
        }

        if (!Uri.TryCreate(manifestUrl, UriKind.Absolute, out var manifestUri))
        {
            return new PlaceholderUpdateService(settings.UpdateChannel);
        }

        return new ManifestUpdateService(settings.UpdateChannel, manifestUri);
    }

    /// <summary>
    /// The match is case-insensitive, so --Background also counts as an unattended launch.
    /// </summary>
    private static bool ShouldShowStartupStatusWindow(string[] args)
    {
        return !args.Any(arg =>
            string.Equals(arg, "--background", StringComparison.OrdinalIgnoreCase)
            || string.Equals(arg, "--startup", StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsLicenseTestModeEnabled(string[] args)
    {
        return false;
    }

    /// <summary>
    /// The environment variable must equal "1" exactly, so a value such as "true" does not count.
    /// </summary>
    private static bool HasLicenseTestModeRequest(string[] args)
    {
        return args.Any(arg => string.Equals(arg, "--license-test-mode", StringComparison.OrdinalIgnoreCase))
            || string.Equals(Environment.GetEnvironmentVariable("JIBRA_LICENSE_TEST_MODE"), "1", StringComparison.Ordinal);
    }
}
