/*
 * Hosts the business onboarding view model as a modal window and turns its Completed and Cancelled
 * events into a DialogResult. A caller using ShowDialog gets true with CompletedLicense filled in,
 * or false with it left null.
 */
using System.Windows;
using GymManagement.App.Models;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class BusinessOnboardingWindow : Window
{
    public LicenseInfo? CompletedLicense { get; private set; }

    public BusinessOnboardingWindow(LicenseInfo? currentLicense, bool isEditMode)
    {
        InitializeComponent();

        var viewModel = new BusinessOnboardingViewModel(currentLicense, isEditMode);
        viewModel.Completed += info =>
        {
            // Stored before DialogResult is set so the caller can read it as soon as ShowDialog
            // returns.
            CompletedLicense = info;
            DialogResult = true;
            Close();
        };
        viewModel.Cancelled += () =>
        {
            DialogResult = false;
            Close();
        };

        DataContext = viewModel;
    }
}
