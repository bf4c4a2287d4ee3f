/*
 * Displays a license message and turns its buttons into events. Buy and Enter license raise their
 * event and then close the window, while Close only closes it. Every path ends in Closed, which
 * the owner uses to start its suppression timer.
 */
using System.Windows;
namespace Jibra.Views;

public partial class LicenseRequiredWindow : Window
{
    public LicenseRequiredWindow(string message)
    {
        InitializeComponent();
        MessageText.Text = message;
    }

    public event EventHandler? BuyRequested;
    public event EventHandler? EnterLicenseRequested;

    private void BuyButton_Click(object sender, RoutedEventArgs e)
    {
        BuyRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }

    private void EnterLicenseButton_Click(object sender, RoutedEventArgs e)
    {
        EnterLicenseRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
