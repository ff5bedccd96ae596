using System;
using System.Windows;
using GymManagement.App.Commands;
using GymManagement.App.Licensing;
using GymManagement.App.Views;
using GymManagement.Core.Enums;

namespace GymManagement.App.ViewModels;

/// <summary>
/// The shell: the current page and the navigation commands. While the stored licence is
/// restricted only Dashboard, Settings and Contact Us open; other pages show the restricted
/// notice instead.
/// </summary>
public class MainLayoutViewModel : BaseViewModel
{
    private object? _currentView;

    /// <summary>
    /// A page view model shown through its DataTemplate, or a SettingsView.
    /// </summary>
    public object? CurrentView
    {
        get => _currentView;
        private set => SetProperty(ref _currentView, value);
    }

    public RelayCommand ShowDashboardCommand { get; }
    public RelayCommand ShowMembersCommand { get; }
    public RelayCommand ShowPlansCommand { get; }
    public RelayCommand ShowPaymentsCommand { get; }
    public RelayCommand ShowWhatsAppCommand { get; }
    public RelayCommand ShowSettingsCommand { get; }
    public RelayCommand ShowContactUsCommand { get; }

    public MainLayoutViewModel()
    {
        ShowDashboardCommand = new RelayCommand(_ => ShowDashboard());
        ShowMembersCommand = new RelayCommand(_ => ShowMembers(MemberFilterType.All));
        ShowPlansCommand = new RelayCommand(_ => OpenLicensedPage(() => new PlansViewModel()));
        ShowPaymentsCommand = new RelayCommand(_ => OpenLicensedPage(() => new PaymentsViewModel()));
        ShowWhatsAppCommand = new RelayCommand(_ => OpenLicensedPage(() => new WhatsAppViewModel()));
        ShowSettingsCommand = new RelayCommand(_ => ShowSettings());
        ShowContactUsCommand = new RelayCommand(_ => CurrentView = new ContactUsViewModel());

        ShowDashboard();
    }

    public void EnsureDashboardActive()
    {
        if (CurrentView is not DashboardViewModel)
            ShowDashboard();
    }

    private void ShowDashboard()
    {
        CurrentView = new DashboardViewModel(ShowMembers);
    }

    private void ShowMembers(MemberFilterType filter)
    {
        OpenLicensedPage(() => new MemberListViewModel(filter));
    }

    private void ShowSettings()
    {
        // SettingsView makes its own view model; an open Settings page is kept as it is.
        if (CurrentView is not SettingsView)
            CurrentView = new SettingsView();
    }

    private void OpenLicensedPage(Func<object> createPage)
    {
        var license = LicenseStorage.Load();
        if (license == null || LicenseAccessPolicy.IsRestricted(license))
        {
            if (LicenseNoticeService.ShowRestrictedAccessNotice(Application.Current?.MainWindow))
                ShowSettings();
            return;
        }

        CurrentView = createPage();
    }
}
