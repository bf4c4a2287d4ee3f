/*
 * Code-behind for the settings window that forwards each button click to the SettingsViewModel
 * held in DataContext. Every handler checks the DataContext type first, so a click does nothing
 * when no such view model is set. Async handlers await the view model's work, and only license-key
 * activation inspects the result. The five Test buttons share one helper that sets a chosen
 * license state.
 */
using Jibra.Models;
using Jibra.ViewModels;
using System.Threading.Tasks;
using System.Windows;

namespace Jibra.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        // Loads the XAML-defined layout and named elements; it must run before any of them are
        // used.
        InitializeComponent();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The pattern check fails for null or any other DataContext type, so the click is silently
        // ignored.
        if (DataContext is SettingsViewModel settings)
        {
            settings.Save();
        }
    }

    private void ResetHotkeyButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            settings.ResetHotkeyToDefault();
        }
    }

    private void BuyButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            settings.OpenCheckout();
        }
    }

    /// <summary>
    /// Event handlers must return void, hence async void; after the await, execution resumes on the
    /// UI thread, which MessageBox.Show relies on.
    /// </summary>
    private async void SaveLicenseKeyButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            var status = await settings.ActivateLicenseKeyAsync();
            // Only Invalid produces a message here; states like Trial or Expired show nothing from
            // this handler.
            if (status.State == LicenseState.Invalid)
            {
                MessageBox.Show(status.Message, "Jibra license", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private async void DeactivateLicenseButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            await settings.DeactivateLicenseAsync();
        }
    }

    private async void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            await settings.CheckForUpdatesAsync();
        }
    }

    private void DownloadUpdateButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SettingsViewModel settings)
        {
            settings.OpenUpdateDownload();
        }
    }

    /// <summary>
    /// Each Test handler passes one fixed state, here NotConfigured, to the shared helper below.
    /// </summary>
    private async void TestNoLicenseButton_Click(object sender, RoutedEventArgs e)
        => await SetDevelopmentLicenseStateAsync(LicenseState.NotConfigured);

    private async void TestTrialButton_Click(object sender, RoutedEventArgs e)
        => await SetDevelopmentLicenseStateAsync(LicenseState.Trial);

    private async void TestExpiredButton_Click(object sender, RoutedEventArgs e)
        => await SetDevelopmentLicenseStateAsync(LicenseState.Expired);

    private async void TestLicensedButton_Click(object sender, RoutedEventArgs e)
        => await SetDevelopmentLicenseStateAsync(LicenseState.Licensed);

    private async void TestInvalidButton_Click(object sender, RoutedEventArgs e)
        => await SetDevelopmentLicenseStateAsync(LicenseState.Invalid);

    /// <summary>
    /// Returns Task so the handlers can await it, and keeps the DataContext check in one place for
    /// all five states.
    /// </summary>
    private async Task SetDevelopmentLicenseStateAsync(LicenseState state)
    {
        if (DataContext is SettingsViewModel settings)
        {
            await settings.SetDevelopmentLicenseStateAsync(state);
        }
    }
}
