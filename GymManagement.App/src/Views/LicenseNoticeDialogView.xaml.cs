/*
 * Shows a modal notice whose title, message and button captions come from the constructor.
 * Severity picks the icon glyph and its brushes. After ShowDialog the caller reads
 * IsPrimaryAction: the primary button sets it true with DialogResult true, the secondary sets both
 * false. Closing the window any other way leaves IsPrimaryAction false.
 */
using System.Windows;
using System.Windows.Media;

namespace GymManagement.App.Views;

public partial class LicenseNoticeDialogView : Window
{
    public bool IsPrimaryAction { get; private set; }

    public LicenseNoticeDialogView(
        string title,
        string message,
        LicenseNoticeSeverity severity,
        string primaryButtonText,
        string? secondaryButtonText = null)
    {
        InitializeComponent();

        Title = title;
        TitleTextBlock.Text = title;
        MessageTextBlock.Text = message;
        PrimaryButton.Content = primaryButtonText;

        // Null, empty or whitespace text leaves SecondaryButton as the XAML declares it, giving a
        // one-button notice.
        if (!string.IsNullOrWhiteSpace(secondaryButtonText))
        {
            SecondaryButton.Content = secondaryButtonText;
            SecondaryButton.Visibility = Visibility.Visible;
        }

        ApplySeverity(severity);
    }

    /// <summary>
    /// Only Warning gets the "!" styling; every other severity value falls through to the "i"
    /// styling below.
    /// </summary>
    private void ApplySeverity(LicenseNoticeSeverity severity)
    {
        if (severity == LicenseNoticeSeverity.Warning)
        {
            // ConvertFromString returns object, so the result is cast to Color before building
            // each brush.
            IconBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEF3C7")!);
            IconBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B")!);
            IconTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B45309")!);
            IconTextBlock.Text = "!";
            return;
        }

        IconBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")!);
        IconBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#60A5FA")!);
        IconTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1D4ED8")!);
        IconTextBlock.Text = "i";
    }

    private void PrimaryButton_Click(object sender, RoutedEventArgs e)
    {
        IsPrimaryAction = true;
        DialogResult = true;
        Close();
    }

    private void SecondaryButton_Click(object sender, RoutedEventArgs e)
    {
        IsPrimaryAction = false;
        DialogResult = false;
        Close();
    }
}
