/*
 * Window for license activation that creates its own ActivateLicenseViewModel as data context.
 */
using System.Windows;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class ActivateLicenseView : Window
{
    public ActivateLicenseView()
    {
        InitializeComponent();
        DataContext = new ActivateLicenseViewModel();
    }
}
