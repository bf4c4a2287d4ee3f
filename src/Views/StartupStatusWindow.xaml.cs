/*
 * Shows a startup hint naming the current hotkey. The settings button runs the delegate supplied
 * by the owner, then closes this window.
 */
using System.Windows;

namespace Jibra.Views;

public partial class StartupStatusWindow : Window
{
    private readonly Action _showSettings;

    public StartupStatusWindow(Action showSettings, string hotkeyText)
    {
        _showSettings = showSettings;
        InitializeComponent();
        InstructionText.Text = $"Select gibberish text, then press {hotkeyText} to fix.";
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        _showSettings();
        Close();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
