/*
 * Backs a license activation screen whose command activates nothing: the entered key is only held
 * for binding, and running the command just swaps the status text for a pointer to the settings
 * screen.
 */
using System.Windows.Input;
using GymManagement.App.Commands;

namespace GymManagement.App.ViewModels;

public class ActivateLicenseViewModel : BaseViewModel
{
    private string _licenseKey = string.Empty;
    private string _statusMessage = "Manual activation is deprecated. Trial starts automatically from cloud.";

    public string LicenseKey
    {
        get => _licenseKey;
        set => SetProperty(ref _licenseKey, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand ActivateCommand { get; }

    public ActivateLicenseViewModel()
    {
        ActivateCommand = new RelayCommand(_ =>
        {
            StatusMessage = "Use Settings > License to manage trial/renewal.";
        }, null);
    }
}
