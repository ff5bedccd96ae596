/*
 * Loads the settings screen with a fresh SettingsViewModel of its own as DataContext.
 */
using System.Windows.Controls;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
        DataContext = new SettingsViewModel();
    }
}
