/*
 * Backs the settings screen of a WPF app. It shows licence and business-profile data, drives plan
 * purchase, payment checks and device transfer through the licence API service, lists and restores
 * database backups, and edits the security PIN settings held by the shared SecurityPinService
 * singleton. The constructor wires the commands, reads the stored licence and PIN settings, starts
 * a silent cloud refresh without awaiting it, and lists backups. Every source of a licence (disk,
 * cloud status, transfer, profile edit) ends in ApplyLicense, which turns the licence into display
 * strings, status brushes, days remaining and the renewal lock. _currentLicense is the one shared
 * licence state, and paths that replace it from the cloud or a dialog save it with LicenseStorage
 * before applying it.
 */
using GymManagement.App.Licensing;
using GymManagement.App.Services;
using GymManagement.App.Models;
using GymManagement.App.Commands;
using GymManagement.Core.Infrastructure;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using System.Threading.Tasks;
using System.Windows.Media;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel, whose SetProperty backs every settable property here. Derived,
    /// read-only properties have no storage of their own, so the setters that feed them raise
    /// OnPropertyChanged for them by name.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private readonly UpdaterService _updaterService;
        private readonly LicenseApiService _licenseApiService;
        private readonly BackupService _backupService;
        /// <summary>
        /// The restore service is given this same backup service instance instead of creating its
        /// own.
        /// </summary>
        private readonly RestoreService _restoreService;
        /// <summary>
        /// Stays null until LicenseStorage.Load or an API call supplies a licence. The licence
        /// commands check it and its LicenseId first, and stop with a message when either is
        /// missing.
        /// </summary>
        private LicenseInfo? _currentLicense;
        private LicensePlanOption? _selectedPlan;
        private BackupFileInfo? _selectedBackup;

        /// <summary>
        /// "N/A" is the placeholder that ApplyLicense also writes for blank values.
        /// IsCopyableValue, ResetPin and TransferToThisDeviceAsync treat "N/A" as no value, so this
        /// text must match what those checks compare against.
        /// </summary>
        private string _gymName = "N/A";
        private string _ownerName = "N/A";
        private string _phoneNumber = "N/A";
        private string _email = "N/A";
        private string _gymAddress = "N/A";
        private string _city = "N/A";
        private string _state = "N/A";
        private string _pinCode = "N/A";
        private string _gstin = "N/A";
        private string _profileStatus = "INCOMPLETE";
        private string _planType = "N/A";
        private string _licenseId = "N/A";
        private string _machineId = "N/A";
        /// <summary>
        /// Raw status text. With the default "UNKNOWN", no keyword in FormatLicenseStatusDisplay
        /// matches, so the pill reads "UNKNOWN" on the neutral grey brushes.
        /// </summary>
        private string _licenseStatus = "UNKNOWN";
        private string _trialStartText = "N/A";
        private string _trialEndText = "N/A";
        private string _paidEndText = "N/A";
        private string _effectiveExpiryText = "N/A";
        private string _daysRemainingText = "N/A";
        private string _purchaseMessage = string.Empty;
        /// <summary>
        /// The order reference lives only in this field between BuyOrRenewAsync and
        /// CheckPaymentStatusAsync. It is cleared once the order reports PAID, and it does not
        /// survive a restart.
        /// </summary>
        private string _pendingOrderRef = string.Empty;
        private string _transferEmail = string.Empty;
        private string _backupStatusMessage = string.Empty;
        private bool _isBusy;
        private bool _isPinLockEnabled;
        /// <summary>
        /// The starting value is one of the PinTimeoutOptions entries. LoadPinSettings replaces it
        /// with the service's value during construction.
        /// </summary>
        private int _selectedPinTimeoutMinutes = 10;
        private string _securityPinStatusText = "PIN Lock: Disabled";
        /// <summary>
        /// Only RecalculateBuyRenewAccess sets these two fields, from the licence's paid end date.
        /// </summary>
        private bool _isBuyRenewLocked;
        private bool _isLicenseDetailsExpanded;
        private string _buyRenewLockReason = string.Empty;
        /// <summary>
        /// This is null when the licence has no effective expiry. ResolveDaysRemainingForeground
        /// uses it to pick the days-remaining colour.
        /// </summary>
        private int? _daysRemainingValue;
        /// <summary>
        /// These static brushes are shared by every instance. The four status classes (active,
        /// warning, danger, neutral) each have a background and foreground pair for the licence
        /// status pill.
        /// </summary>
        private static readonly Brush StatusActiveBackgroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCFCE7"));
        private static readonly Brush StatusActiveForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#166534"));
        private static readonly Brush StatusWarningBackgroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEF3C7"));
        private static readonly Brush StatusWarningForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#92400E"));
        private static readonly Brush StatusDangerBackgroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2"));
        private static readonly Brush StatusDangerForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B91C1C"));
        private static readonly Brush StatusNeutralBackgroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E7EB"));
        private static readonly Brush StatusNeutralForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#374151"));
        /// <summary>
        /// These text colours are for the days-remaining value. ResolveDaysRemainingForeground
        /// chooses among them.
        /// </summary>
        private static readonly Brush DaysPositiveForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#047857"));
        private static readonly Brush DaysWarningForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B45309"));
        private static readonly Brush DaysExpiredForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B91C1C"));
        private static readonly Brush DaysNeutralForegroundBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#111827"));

        /// <summary>
        /// RefreshLicenseAsync refills this list whenever the plans call succeeds.
        /// </summary>
        public ObservableCollection<LicensePlanOption> PlanOptions { get; } = new ObservableCollection<LicensePlanOption>();
        /// <summary>
        /// RefreshBackups rebuilds this list from the backup service.
        /// </summary>
        public ObservableCollection<BackupFileInfo> BackupOptions { get; } = new ObservableCollection<BackupFileInfo>();
        /// <summary>
        /// These are the fixed minute values offered for the PIN timeout.
        /// </summary>
        public ObservableCollection<int> PinTimeoutOptions { get; } = new ObservableCollection<int> { 5, 10, 15, 20, 25, 30 };

        public SettingsViewModel()
        {
            _updaterService = new UpdaterService();
            _licenseApiService = new LicenseApiService();
            _backupService = new BackupService();
            _restoreService = new RestoreService(_backupService);
            // The PIN singleton is initialised before any command can run. LoadPinSettings calls
            // Initialize again when it reads the settings.
            SecurityPinService.Instance.Initialize();

            // Only BuyOrRenew, RestoreSelectedBackup, LockNow and the two copy commands have a
            // CanExecute predicate. The setters that change those predicates' inputs call
            // CommandManager.InvalidateRequerySuggested so bound buttons re-evaluate.
            CheckUpdateCommand = new RelayCommand(async _ => await CheckForUpdates());
            RefreshLicenseCommand = new RelayCommand(async _ => await RefreshLicenseAsync(silent: false));
            BuyOrRenewCommand = new RelayCommand(async _ => await BuyOrRenewAsync(), _ => CanBuyOrRenew);
            CheckPaymentStatusCommand = new RelayCommand(async _ => await CheckPaymentStatusAsync());
            TransferToThisDeviceCommand = new RelayCommand(async _ => await TransferToThisDeviceAsync());
            EditBusinessProfileCommand = new RelayCommand(async _ => await EditBusinessProfileAsync());
            RefreshBackupsCommand = new RelayCommand(_ => RefreshBackups());
            ImportBackupFileCommand = new RelayCommand(_ => ImportBackupFile());
            RestoreSelectedBackupCommand = new RelayCommand(_ => RestoreSelectedBackup(), _ => SelectedBackup != null);
            SetOrChangePinCommand = new RelayCommand(_ => SetOrChangePin());
            SavePinSettingsCommand = new RelayCommand(_ => SavePinSettings());
            LockNowCommand = new RelayCommand(_ => LockNow(), _ => CanLockNow);
            ResetPinCommand = new RelayCommand(_ => ResetPin());
            ToggleLicenseDetailsCommand = new RelayCommand(_ => ToggleLicenseDetails());
            CopyLicenseIdCommand = new RelayCommand(_ => CopyLicenseId(), _ => IsCopyableValue(LicenseId));
            CopyMachineIdCommand = new RelayCommand(_ => CopyMachineId(), _ => IsCopyableValue(MachineId));

            // The cached licence is applied first so the screen has data before any network call.
            // The refresh task is discarded, so the constructor returns at once and cloud data
            // arrives later through the property setters.
            LoadLicenseFromDisk();
            LoadPinSettings();
            _ = RefreshLicenseAsync(silent: true);
            RefreshBackups();
        }

        public string GymName { get => _gymName; set => SetProperty(ref _gymName, value); }
        public string OwnerName { get => _ownerName; set => SetProperty(ref _ownerName, value); }
        public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string GymAddress { get => _gymAddress; set => SetProperty(ref _gymAddress, value); }
        public string City { get => _city; set => SetProperty(ref _city, value); }
        public string State { get => _state; set => SetProperty(ref _state, value); }
        public string PinCode { get => _pinCode; set => SetProperty(ref _pinCode, value); }
        public string Gstin { get => _gstin; set => SetProperty(ref _gstin, value); }
        /// <summary>
        /// This holds "COMPLETE" or "INCOMPLETE", from LicenseInfo.IsProfileComplete.
        /// </summary>
        public string ProfileStatus { get => _profileStatus; set => SetProperty(ref _profileStatus, value); }
        public string PlanType { get => _planType; set => SetProperty(ref _planType, value); }
        /// <summary>
        /// Changing the licence id or machine id changes whether the copy commands can run, so WPF is
        /// asked to re-query CanExecute.
        /// </summary>
        public string LicenseId { get => _licenseId; set { if (SetProperty(ref _licenseId, value)) { CommandManager.InvalidateRequerySuggested(); } } }
        /// <summary>
        /// Like LicenseId, this asks WPF to requery CanExecute, here for CopyMachineIdCommand.
        /// </summary>
        public string MachineId { get => _machineId; set { if (SetProperty(ref _machineId, value)) { CommandManager.InvalidateRequerySuggested(); } } }
        /// <summary>
        /// This setter raises change notifications for the text, brushes and transfer visibility
        /// derived from the status. Without them, those bindings would keep showing the old status.
        /// </summary>
        public string LicenseStatus
        {
            get => _licenseStatus;
            set
            {
                if (SetProperty(ref _licenseStatus, value))
                {
                    OnPropertyChanged(nameof(IsTransferVisible));
                    OnPropertyChanged(nameof(LicenseStatusDisplayText));
                    OnPropertyChanged(nameof(LicenseStatusPillBackgroundBrush));
                    OnPropertyChanged(nameof(LicenseStatusPillForegroundBrush));
                }
            }
        }
        public string TrialStartText { get => _trialStartText; set => SetProperty(ref _trialStartText, value); }
        public string TrialEndText { get => _trialEndText; set => SetProperty(ref _trialEndText, value); }
        public string PaidEndText { get => _paidEndText; set => SetProperty(ref _paidEndText, value); }
        public string EffectiveExpiryText { get => _effectiveExpiryText; set => SetProperty(ref _effectiveExpiryText, value); }
        public string DaysRemainingText { get => _daysRemainingText; set => SetProperty(ref _daysRemainingText, value); }
        public string PurchaseMessage { get => _purchaseMessage; set => SetProperty(ref _purchaseMessage, value); }
        /// <summary>
        /// HasPendingOrder is computed from this value, so it is raised whenever the reference
        /// changes.
        /// </summary>
        public string PendingOrderRef { get => _pendingOrderRef; set { if (SetProperty(ref _pendingOrderRef, value)) OnPropertyChanged(nameof(HasPendingOrder)); } }
        public string TransferEmail { get => _transferEmail; set => SetProperty(ref _transferEmail, value); }
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }
        /// <summary>
        /// This is an exact, case-sensitive comparison, whereas the display helpers upper-case the
        /// status and search for substrings.
        /// </summary>
        public bool IsTransferVisible => LicenseStatus == "MACHINE_MISMATCH";

        public string BackupStatusMessage
        {
            get => _backupStatusMessage;
            set => SetProperty(ref _backupStatusMessage, value);
        }

        public bool IsPinLockEnabled
        {
            get => _isPinLockEnabled;
            set => SetProperty(ref _isPinLockEnabled, value);
        }

        public string SecurityPinStatusText
        {
            get => _securityPinStatusText;
            set => SetProperty(ref _securityPinStatusText, value);
        }

        /// <summary>
        /// This reads the singleton live and has no backing field. LoadPinSettings raises its
        /// change after every PIN operation so the Lock Now button follows the service state.
        /// </summary>
        public bool CanLockNow => SecurityPinService.Instance.IsProtectionEnabled && SecurityPinService.Instance.IsUnlocked;

        /// <summary>
        /// The private setter means only RecalculateBuyRenewAccess can lock renewal. Each change
        /// refreshes CanBuyOrRenew, the lock message and command availability.
        /// </summary>
        public bool IsBuyRenewLocked
        {
            get => _isBuyRenewLocked;
            private set
            {
                if (SetProperty(ref _isBuyRenewLocked, value))
                {
                    OnPropertyChanged(nameof(CanBuyOrRenew));
                    OnPropertyChanged(nameof(ShowBuyRenewLockMessage));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string BuyRenewLockReason
        {
            get => _buyRenewLockReason;
            private set
            {
                if (SetProperty(ref _buyRenewLockReason, value))
                {
                    OnPropertyChanged(nameof(ShowBuyRenewLockMessage));
                }
            }
        }

        /// <summary>
        /// This is the CanExecute predicate of BuyOrRenewCommand, and BuyOrRenewAsync checks it
        /// again itself.
        /// </summary>
        public bool CanBuyOrRenew => !IsBuyRenewLocked;
        /// <summary>
        /// The lock message shows only when renewal is locked and a reason text exists.
        /// </summary>
        public bool ShowBuyRenewLockMessage => IsBuyRenewLocked && !string.IsNullOrWhiteSpace(BuyRenewLockReason);
        public bool HasPendingOrder => !string.IsNullOrWhiteSpace(PendingOrderRef);

        /// <summary>
        /// The toggle text is derived from this flag, so the setter raises it too.
        /// </summary>
        public bool IsLicenseDetailsExpanded
        {
            get => _isLicenseDetailsExpanded;
            set
            {
                if (SetProperty(ref _isLicenseDetailsExpanded, value))
                {
                    OnPropertyChanged(nameof(LicenseDetailsToggleText));
                }
            }
        }

        public string LicenseDetailsToggleText => IsLicenseDetailsExpanded ? "Hide Details" : "Show Details";
        public string LicenseStatusDisplayText => FormatLicenseStatusDisplay(LicenseStatus);
        public Brush LicenseStatusPillBackgroundBrush => ResolveLicenseStatusPillBackground(LicenseStatus);
        public Brush LicenseStatusPillForegroundBrush => ResolveLicenseStatusPillForeground(LicenseStatus);
        /// <summary>
        /// This reads the private field, not a property, so ApplyLicense raises this name after it
        /// updates _daysRemainingValue.
        /// </summary>
        public Brush DaysRemainingForegroundBrush => ResolveDaysRemainingForeground(_daysRemainingValue);

        public LicensePlanOption? SelectedPlan
        {
            get => _selectedPlan;
            set => SetProperty(ref _selectedPlan, value);
        }

        /// <summary>
        /// Changing the selection refreshes the three detail texts and requeries
        /// RestoreSelectedBackupCommand, whose CanExecute needs a non-null selection.
        /// </summary>
        public BackupFileInfo? SelectedBackup
        {
            get => _selectedBackup;
            set
            {
                if (SetProperty(ref _selectedBackup, value))
                {
                    OnPropertyChanged(nameof(SelectedBackupLastModifiedText));
                    OnPropertyChanged(nameof(SelectedBackupSizeText));
                    OnPropertyChanged(nameof(SelectedBackupPathText));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string SelectedBackupLastModifiedText =>
            SelectedBackup != null
                ? SelectedBackup.LastModified.ToString("dd MMM yyyy hh:mm tt")
                : "N/A";

        /// <summary>
        /// The size is always shown in kilobytes with one decimal and group separators. For
        /// example, 1536 bytes gives "1.5 KB" and 2097152 bytes gives "2,048.0 KB".
        /// </summary>
        public string SelectedBackupSizeText =>
            SelectedBackup != null
                ? $"{SelectedBackup.SizeBytes / 1024.0:N1} KB"
                : "N/A";

        public string SelectedBackupPathText => SelectedBackup?.Path ?? "N/A";
        /// <summary>
        /// The path is read from the service on each access. RefreshBackups raises this name so the
        /// view re-reads it.
        /// </summary>
        public string BackupFolderPath => _backupService.BackupFolderPath;
        public int SelectedPinTimeoutMinutes
        {
            get => _selectedPinTimeoutMinutes;
            set => SetProperty(ref _selectedPinTimeoutMinutes, value);
        }

        public string AppVersion
        {
            get
            {
                var v = Assembly.GetExecutingAssembly().GetName().Version;
                return v != null ? $"v{v.Major}.{v.Minor}.{v.Build}" : "v0.0.0";
            }
        }

        /// <summary>
        /// Each command is assigned once in the constructor.
        /// </summary>
        public RelayCommand CheckUpdateCommand { get; }
        public RelayCommand RefreshLicenseCommand { get; }
        public RelayCommand BuyOrRenewCommand { get; }
        public RelayCommand CheckPaymentStatusCommand { get; }
        public RelayCommand TransferToThisDeviceCommand { get; }
        public RelayCommand EditBusinessProfileCommand { get; }
        public RelayCommand RefreshBackupsCommand { get; }
        public RelayCommand ImportBackupFileCommand { get; }
        public RelayCommand RestoreSelectedBackupCommand { get; }
        public RelayCommand SetOrChangePinCommand { get; }
        public RelayCommand SavePinSettingsCommand { get; }
        public RelayCommand LockNowCommand { get; }
        public RelayCommand ResetPinCommand { get; }
        public RelayCommand ToggleLicenseDetailsCommand { get; }
        public RelayCommand CopyLicenseIdCommand { get; }
        public RelayCommand CopyMachineIdCommand { get; }

        /// <summary>
        /// When nothing is stored, the current licence and the displayed values are left as they
        /// were.
        /// </summary>
        private void LoadLicenseFromDisk()
        {
            var loaded = LicenseStorage.Load();
            if (loaded == null)
            {
                return;
            }

            _currentLicense = loaded;
            ApplyLicense(loaded);
        }

        /// <summary>
        /// The licence status is fetched first and the plan list second. Plans are requested even
        /// when the status call fails. The silent flag hides only the success message, so failure
        /// messages appear even during the constructor's background refresh.
        /// </summary>
        private async Task RefreshLicenseAsync(bool silent)
        {
            // A missing licence id triggers one more disk read before the method gives up.
            if (_currentLicense == null || string.IsNullOrWhiteSpace(_currentLicense.LicenseId))
            {
                LoadLicenseFromDisk();
            }

            if (_currentLicense == null || string.IsNullOrWhiteSpace(_currentLicense.LicenseId))
            {
                PurchaseMessage = "No local license found. Restart app with internet to bootstrap trial.";
                return;
            }

            // There is no catch block. An exception from an API call leaves through the returned
            // task after the finally block has reset IsBusy.
            IsBusy = true;
            try
            {
                // The machine id is generated again on every call and sent with the licence id.
                var machineId = MachineIdGenerator.Generate();
                var result = await _licenseApiService.GetStatusAsync(_currentLicense.LicenseId, machineId);
                if (result.Success && result.License != null)
                {
                    _currentLicense = result.License;
                    // The cloud copy is given this install's id from InstallIdStorage before it is
                    // saved, so the stored licence carries the local value whatever the response
                    // held.
                    _currentLicense.InstallId = InstallIdStorage.GetOrCreate();
                    LicenseStorage.Save(_currentLicense);
                    ApplyLicense(_currentLicense);
                    if (!silent)
                    {
                        PurchaseMessage = "License refreshed from cloud.";
                    }
                }
                else
                {
                    PurchaseMessage = "Cloud refresh failed: " + result.Message;
                }

                var plansResult = await _licenseApiService.GetPlansAsync();
                if (plansResult.Success)
                {
                    // The list is rebuilt in full. An existing SelectedPlan is kept as it is; only
                    // a null selection falls back to the first plan.
                    PlanOptions.Clear();
                    foreach (var plan in plansResult.Plans)
                        PlanOptions.Add(plan);
                    if (SelectedPlan == null && PlanOptions.Count > 0)
                        SelectedPlan = PlanOptions[0];
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The guards run in order: renewal lock, licence context, then plan selection. The first
        /// guard repeats the command's CanExecute check and falls back to a fixed message when no
        /// lock reason is set.
        /// </summary>
        private async Task BuyOrRenewAsync()
        {
            if (!CanBuyOrRenew)
            {
                PurchaseMessage = string.IsNullOrWhiteSpace(BuyRenewLockReason)
                    ? "Renewal is available only in the last 5 days of an active paid plan."
                    : BuyRenewLockReason;
                return;
            }

            if (_currentLicense == null || string.IsNullOrWhiteSpace(_currentLicense.LicenseId))
            {
                PurchaseMessage = "License context missing.";
                return;
            }

            if (SelectedPlan == null)
            {
                PurchaseMessage = "Select a plan first.";
                return;
            }

            IsBusy = true;
            try
            {
                var machineId = MachineIdGenerator.Generate();
                var result = await _licenseApiService.CreateOrderAsync(_currentLicense.LicenseId, SelectedPlan.PlanId, machineId);
                if (!result.Success)
                {
                    PurchaseMessage = result.Message;
                    return;
                }

                // The order reference is stored before the browser is launched. If Process.Start
                // throws, the catch replaces the instructions with the error, but the reference
                // stays and Check Payment still works.
                PendingOrderRef = result.OrderRef;
                PurchaseMessage = "Order created (" + PendingOrderRef + "). Complete payment in browser, then click Check Payment.";

                // UseShellExecute lets the operating system open the payment URL in the default
                // browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = result.PaymentUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                PurchaseMessage = "Checkout error: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// With no pending order, this behaves as a manual licence refresh.
        /// </summary>
        private async Task CheckPaymentStatusAsync()
        {
            if (string.IsNullOrWhiteSpace(PendingOrderRef))
            {
                await RefreshLicenseAsync(silent: false);
                return;
            }

            IsBusy = true;
            try
            {
                var result = await _licenseApiService.GetOrderStatusAsync(PendingOrderRef);
                if (!result.Success)
                {
                    PurchaseMessage = result.Message;
                    return;
                }

                PurchaseMessage = "Payment status: " + result.PaymentStatus;
                // Only the exact text "PAID" clears the order and pulls the licence again. Any
                // other status keeps the reference so the user can check again. After a successful
                // refresh, the "Payment status" message is replaced by the refresh message. The
                // inner refresh resets IsBusy in its own finally block, so IsBusy is already false
                // before this method's finally runs.
                if (result.PaymentStatus == "PAID")
                {
                    PendingOrderRef = string.Empty;
                    await RefreshLicenseAsync(silent: false);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The transfer sends the licence id, an email, and this machine's machine id and install
        /// id. The licence returned by the API replaces the current one, is saved as received, and
        /// is applied.
        /// </summary>
        private async Task TransferToThisDeviceAsync()
        {
            if (_currentLicense == null || string.IsNullOrWhiteSpace(_currentLicense.LicenseId))
            {
                PurchaseMessage = "License context missing.";
                return;
            }

            // A typed transfer email takes precedence over the profile email. The "N/A" check
            // rejects the profile placeholder when no real email was loaded.
            var email = string.IsNullOrWhiteSpace(TransferEmail) ? Email : TransferEmail;
            if (string.IsNullOrWhiteSpace(email) || email == "N/A")
            {
                PurchaseMessage = "Enter the license email for transfer.";
                return;
            }

            IsBusy = true;
            try
            {
                var machineId = MachineIdGenerator.Generate();
                var installId = InstallIdStorage.GetOrCreate();
                var result = await _licenseApiService.TransferToThisDeviceAsync(_currentLicense.LicenseId, email, machineId, installId);
                if (!result.Success || result.License == null)
                {
                    PurchaseMessage = result.Message;
                    return;
                }

                _currentLicense = result.License;
                LicenseStorage.Save(_currentLicense);
                ApplyLicense(_currentLicense);
                PurchaseMessage = "License transferred to this machine.";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This opens the onboarding window in edit mode as a modal dialog. The licence changes
        /// only when the dialog returns true and supplies a completed licence.
        /// </summary>
        private async Task EditBusinessProfileAsync()
        {
            if (_currentLicense == null || string.IsNullOrWhiteSpace(_currentLicense.LicenseId))
            {
                PurchaseMessage = "License context missing.";
                return;
            }

            var dialog = new Views.BusinessOnboardingWindow(_currentLicense, isEditMode: true);
            if (dialog.ShowDialog() == true && dialog.CompletedLicense != null)
            {
                _currentLicense = dialog.CompletedLicense;
                LicenseStorage.Save(_currentLicense);
                ApplyLicense(_currentLicense);
                PurchaseMessage = "Business profile updated.";
            }

            // Awaiting a completed task keeps the async Task signature used by the command lambda.
            // The method runs wholly on the calling thread.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Copies a licence into the bound properties, mapping blank strings to "N/A" and a blank
        /// status to "UNKNOWN". It then recomputes the expiry texts, days remaining, status visuals
        /// and renewal lock. Every path that obtains a licence ends here.
        /// </summary>
        private void ApplyLicense(LicenseInfo info)
        {
            GymName = string.IsNullOrWhiteSpace(info.GymName) ? "N/A" : info.GymName;
            OwnerName = string.IsNullOrWhiteSpace(info.OwnerName) ? "N/A" : info.OwnerName;
            PhoneNumber = string.IsNullOrWhiteSpace(info.PhoneNumber) ? "N/A" : info.PhoneNumber;
            Email = string.IsNullOrWhiteSpace(info.Email) ? "N/A" : info.Email;
            GymAddress = string.IsNullOrWhiteSpace(info.GymAddress) ? "N/A" : info.GymAddress;
            City = string.IsNullOrWhiteSpace(info.City) ? "N/A" : info.City;
            State = string.IsNullOrWhiteSpace(info.State) ? "N/A" : info.State;
            PinCode = string.IsNullOrWhiteSpace(info.PinCode) ? "N/A" : info.PinCode;
            Gstin = string.IsNullOrWhiteSpace(info.Gstin) ? "N/A" : info.Gstin;
            ProfileStatus = info.IsProfileComplete ? "COMPLETE" : "INCOMPLETE";
            PlanType = FormatPlanDisplay(info.PlanType);
            LicenseId = string.IsNullOrWhiteSpace(info.LicenseId) ? "N/A" : info.LicenseId;
            MachineId = string.IsNullOrWhiteSpace(info.MachineId) ? "N/A" : info.MachineId;
            LicenseStatus = string.IsNullOrWhiteSpace(info.Status) ? "UNKNOWN" : info.Status;

            // A default DateTime counts as unset and shows "N/A". Set values are converted to
            // local time and formatted as day, short month and year.
            TrialStartText = info.TrialStartUtc != default ? info.TrialStartUtc.ToLocalTime().ToString("dd MMM yyyy") : "N/A";
            TrialEndText = info.TrialEndUtc != default ? info.TrialEndUtc.ToLocalTime().ToString("dd MMM yyyy") : "N/A";
            PaidEndText = info.PaidEndUtc.HasValue ? info.PaidEndUtc.Value.ToLocalTime().ToString("dd MMM yyyy") : "N/A";

            var effective = info.EffectiveExpiryUtc;
            EffectiveExpiryText = effective != default ? effective.ToLocalTime().ToString("dd MMM yyyy") : "N/A";
            if (effective == default)
            {
                _daysRemainingValue = null;
                DaysRemainingText = "N/A";
            }
            else
            {
                // Whole days are taken between the effective date and today's UTC date. If the
                // effective date is 3 days after today, days is 3 and the text is "3 day(s)". The
                // same day gives "0 day(s)". Two days before today gives -2 and "Expired 2 day(s)
                // ago".
                var days = (int)(effective.Date - DateTime.UtcNow.Date).TotalDays;
                _daysRemainingValue = days;
                DaysRemainingText = days >= 0 ? $"{days} day(s)" : $"Expired {Math.Abs(days)} day(s) ago";
            }
            OnPropertyChanged(nameof(DaysRemainingForegroundBrush));

            // These are raised even when LicenseStatus itself did not change, in which case its
            // setter raises nothing, so every derived binding re-reads after each apply.
            OnPropertyChanged(nameof(IsTransferVisible));
            OnPropertyChanged(nameof(HasPendingOrder));
            OnPropertyChanged(nameof(LicenseStatusDisplayText));
            OnPropertyChanged(nameof(LicenseStatusPillBackgroundBrush));
            OnPropertyChanged(nameof(LicenseStatusPillForegroundBrush));
            RecalculateBuyRenewAccess(info);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The whole update check is delegated to UpdaterService. This view model shows no result
        /// of its own.
        /// </summary>
        private async Task CheckForUpdates()
        {
            await _updaterService.CheckForUpdatesAsync();
        }

        /// <summary>
        /// When the backup feature is disabled, the list is emptied, the selection cleared and the
        /// service's status text shown. Otherwise the list is rebuilt in the order ListBackups
        /// returns, and the first entry is selected. The list is cleared before ListBackups runs,
        /// so an exception can leave it partly filled beside the error message.
        /// </summary>
        private void RefreshBackups()
        {
            if (!_backupService.IsFeatureEnabled)
            {
                BackupOptions.Clear();
                SelectedBackup = null;
                BackupStatusMessage = _backupService.GetLastStatusMessage();
                OnPropertyChanged(nameof(BackupFolderPath));
                return;
            }

            try
            {
                BackupOptions.Clear();
                foreach (var item in _backupService.ListBackups())
                {
                    BackupOptions.Add(item);
                }

                SelectedBackup = BackupOptions.Count > 0 ? BackupOptions[0] : null;
                BackupStatusMessage = _backupService.GetLastStatusMessage();
                OnPropertyChanged(nameof(BackupFolderPath));
            }
            catch (Exception ex)
            {
                BackupStatusMessage = "Could not load backups: " + ex.Message;
            }
        }

        private void ImportBackupFile()
        {
            if (!_backupService.IsFeatureEnabled)
            {
                BackupStatusMessage = _backupService.GetLastStatusMessage();
                return;
            }

            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    Multiselect = false,
                    Title = "Select Backup Database File"
                };

                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // Both paths are made absolute and compared ignoring case, so a differently
                // written path to the live database file is still refused.
                if (string.Equals(
                    Path.GetFullPath(dialog.FileName),
                    Path.GetFullPath(AppPaths.DatabasePath),
                    StringComparison.OrdinalIgnoreCase))
                {
                    BackupStatusMessage = "You cannot import the currently active live database file.";
                    return;
                }

                // RefreshBackups then sets BackupStatusMessage again from the service's last
                // status message. The text that stays on screen is that message, or the load
                // error, not necessarily result.Message.
                var result = _backupService.ImportBackupFile(dialog.FileName);
                BackupStatusMessage = result.Message;
                RefreshBackups();
            }
            catch (Exception ex)
            {
                BackupStatusMessage = "Backup import failed: " + ex.Message;
            }
        }

        /// <summary>
        /// This needs the feature enabled, a selection, and an explicit Yes. The restore is only
        /// queued through RestoreService, and the application then relaunches itself. A queue
        /// failure shows its message and no restart happens.
        /// </summary>
        private void RestoreSelectedBackup()
        {
            if (!_backupService.IsFeatureEnabled)
            {
                BackupStatusMessage = _backupService.GetLastStatusMessage();
                return;
            }

            if (SelectedBackup == null)
            {
                BackupStatusMessage = "Select a backup date first.";
                return;
            }

            var confirm = MessageBox.Show(
                "This process cannot be reversed.\nCurrent data will be replaced with the selected backup.\n\nDo you want to continue?",
                "Restore Backup",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes)
            {
                return;
            }

            var result = _restoreService.QueueRestore(SelectedBackup.Path);
            if (!result.Success)
            {
                BackupStatusMessage = result.Message;
                return;
            }

            BackupStatusMessage = "Restore scheduled. Restarting application...";
            RestartApplication();
        }

        /// <summary>
        /// The new process is started before the current application shuts down. If the executable
        /// path is unknown, a message box is shown and the app keeps running, with the restore
        /// already queued.
        /// </summary>
        private static void RestartApplication()
        {
            string? exePath = Environment.ProcessPath;
            if (string.IsNullOrWhiteSpace(exePath))
            {
                MessageBox.Show("Could not determine app path for restart.");
                return;
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true
            });
            Application.Current.Shutdown();
        }

        /// <summary>
        /// All PIN fields are re-read from the singleton after every PIN action. The checkbox,
        /// timeout and status text then show what the service reports after the call, not what the
        /// user entered.
        /// </summary>
        private void LoadPinSettings()
        {
            var pinService = SecurityPinService.Instance;
            pinService.Initialize();
            IsPinLockEnabled = pinService.IsFeatureEnabled;
            SelectedPinTimeoutMinutes = pinService.TimeoutMinutes;
            SecurityPinStatusText = pinService.BuildUnlockIndicatorText();
            OnPropertyChanged(nameof(CanLockNow));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Sends the edited enabled flag and timeout to the service. The service's result message
        /// appears in PurchaseMessage, the same message line the licence actions use.
        /// </summary>
        private void SavePinSettings()
        {
            var result = SecurityPinService.Instance.UpdateConfiguration(IsPinLockEnabled, SelectedPinTimeoutMinutes);
            PurchaseMessage = result.Message;
            LoadPinSettings();
        }

        /// <summary>
        /// This opens the PIN dialog without owner-phone verification. The dialog is owned by the
        /// active window when one can be found.
        /// </summary>
        private void SetOrChangePin()
        {
            var dialog = new Views.SecurityPinSetupDialogView(requireOwnerPhone: false, expectedOwnerPhone: string.Empty);
            var owner = GetOwnerWindow();
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var result = SecurityPinService.Instance.SetOrChangePin(dialog.NewPin);
            PurchaseMessage = result.Message;
            LoadPinSettings();
        }

        /// <summary>
        /// A reset needs the owner phone from the loaded profile. The dialog asks the user for the
        /// phone, and the service receives both the entered and the expected number together with
        /// the new PIN.
        /// </summary>
        private void ResetPin()
        {
            var ownerPhone = PhoneNumber;
            if (string.IsNullOrWhiteSpace(ownerPhone) || ownerPhone == "N/A")
            {
                PurchaseMessage = "Owner phone number is unavailable in profile.";
                return;
            }

            var dialog = new Views.SecurityPinSetupDialogView(requireOwnerPhone: true, expectedOwnerPhone: ownerPhone);
            var owner = GetOwnerWindow();
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var result = SecurityPinService.Instance.ResetPinWithOwnerPhone(dialog.EnteredOwnerPhone, ownerPhone, dialog.NewPin);
            PurchaseMessage = result.Message;
            LoadPinSettings();
        }

        /// <summary>
        /// After locking, LoadPinSettings refreshes CanLockNow. The lock command then disables
        /// itself once the service reports the PIN as locked.
        /// </summary>
        private void LockNow()
        {
            SecurityPinService.Instance.LockNow();
            PurchaseMessage = "Security PIN lock engaged.";
            LoadPinSettings();
        }

        private void ToggleLicenseDetails()
        {
            IsLicenseDetailsExpanded = !IsLicenseDetailsExpanded;
        }

        private void CopyLicenseId()
        {
            CopyTextToClipboard(LicenseId, "License ID");
        }

        private void CopyMachineId()
        {
            CopyTextToClipboard(MachineId, "Machine ID");
        }

        /// <summary>
        /// The value is checked again here because the CanExecute state can be stale. The text is
        /// trimmed before copying. Clipboard.SetText can throw when the clipboard cannot be opened,
        /// so the failure is reported instead of thrown.
        /// </summary>
        private void CopyTextToClipboard(string value, string label)
        {
            if (!IsCopyableValue(value))
            {
                PurchaseMessage = label + " is not available.";
                return;
            }

            try
            {
                System.Windows.Clipboard.SetText(value.Trim());
                PurchaseMessage = label + " copied.";
            }
            catch (Exception ex)
            {
                PurchaseMessage = "Could not copy " + label + ": " + ex.Message;
            }
        }

        /// <summary>
        /// The active window is preferred, then the main window. The result is null when no WPF
        /// Application exists, and the callers then leave the dialog without an owner.
        /// </summary>
        private static Window? GetOwnerWindow()
        {
            if (Application.Current == null)
            {
                return null;
            }

            return Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.IsActive)
                ?? Application.Current.MainWindow;
        }

        /// <summary>
        /// Blank or "TRIAL" input gives "Trial". "premium_12m" upper-cases to "PREMIUM_12M" and
        /// becomes "Premium - 12 Months", and "BASIC_1M" becomes "Basic - 1 Month". "BASIC_0M", or
        /// a month number too large for int, matches the pattern but fails the months check and
        /// falls through to "BASIC 0M"-style output. Any other value, such as "GOLD_PLAN", becomes
        /// "GOLD PLAN".
        /// </summary>
        private static string FormatPlanDisplay(string? rawPlanType)
        {
            if (string.IsNullOrWhiteSpace(rawPlanType))
            {
                return "Trial";
            }

            var normalized = rawPlanType.Trim().ToUpperInvariant();
            if (normalized == "TRIAL")
            {
                return "Trial";
            }

            var match = Regex.Match(normalized, "^(BASIC|PREMIUM)_(\\d+)M$");
            if (match.Success)
            {
                // normalized is already upper case, so this comparison matches exactly "PREMIUM".
                var tier = match.Groups[1].Value.Equals("PREMIUM", StringComparison.OrdinalIgnoreCase) ? "Premium" : "Basic";
                var months = int.TryParse(match.Groups[2].Value, out var parsed) ? parsed : 0;
                if (months > 0)
                {
                    var label = months == 1 ? "1 Month" : (months + " Months");
                    return tier + " - " + label;
                }
            }

            return normalized.Replace('_', ' ');
        }

        /// <summary>
        /// A licence with no paid end date, such as a trial, is never locked. With a paid end date
        /// 12 days away, remainingDays is 12, which is greater than 5, so renewal is locked with
        /// "Current remaining: 12 day(s)". At 5 days or fewer, including past dates, it is
        /// unlocked.
        /// </summary>
        private void RecalculateBuyRenewAccess(LicenseInfo info)
        {
            if (!info.PaidEndUtc.HasValue)
            {
                IsBuyRenewLocked = false;
                BuyRenewLockReason = string.Empty;
                return;
            }

            var today = DateTime.UtcNow.Date;
            // Subtracting two dates gives whole days, so the time of day on the paid end date does
            // not matter.
            var remainingDays = (info.PaidEndUtc.Value.Date - today).Days;
            if (remainingDays > 5)
            {
                IsBuyRenewLocked = true;
                BuyRenewLockReason = $"Renewal opens in last 5 days. Current remaining: {remainingDays} day(s).";
                return;
            }

            IsBuyRenewLocked = false;
            BuyRenewLockReason = string.Empty;
        }

        /// <summary>
        /// The value is trimmed and "N/A" is matched in any case. The copy commands' CanExecute and
        /// CopyTextToClipboard both use this check.
        /// </summary>
        private static bool IsCopyableValue(string? value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && !string.Equals(value.Trim(), "N/A", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The keywords are tested in order and the first match wins. "TRIAL_EXPIRED" gives
        /// "Expired", not "Trial". "TRIAL_ACTIVE" gives "Active", because ACTIVE is tested before
        /// TRIAL. "ORDER_CREATED" gives "Pending". Unmatched values are shown upper-cased with
        /// underscores turned into spaces, so "ON_HOLD" gives "ON HOLD".
        /// </summary>
        private static string FormatLicenseStatusDisplay(string? rawStatus)
        {
            if (string.IsNullOrWhiteSpace(rawStatus))
            {
                return "Unknown";
            }

            var normalized = rawStatus.Trim().ToUpperInvariant();
            if (normalized.Contains("EXPIRED"))
            {
                return "Expired";
            }

            if (normalized.Contains("MISMATCH"))
            {
                return "Machine Mismatch";
            }

            if (normalized.Contains("ACTIVE"))
            {
                return "Active";
            }

            if (normalized.Contains("PENDING") || normalized.Contains("CREATED"))
            {
                return "Pending";
            }

            if (normalized.Contains("TRIAL"))
            {
                return "Trial";
            }

            if (normalized.Contains("FAILED"))
            {
                return "Failed";
            }

            return normalized.Replace('_', ' ');
        }

        /// <summary>
        /// The grouping differs from the display text: EXPIRED and FAILED are danger, PENDING,
        /// CREATED and MISMATCH are warning, and ACTIVE and TRIAL are active. A null status becomes
        /// an empty string and gets the neutral brush. "TRIAL_EXPIRED" is danger because that group
        /// is tested first.
        /// </summary>
        private static Brush ResolveLicenseStatusPillBackground(string? rawStatus)
        {
            var normalized = (rawStatus ?? string.Empty).Trim().ToUpperInvariant();
            if (normalized.Contains("EXPIRED") || normalized.Contains("FAILED"))
            {
                return StatusDangerBackgroundBrush;
            }

            if (normalized.Contains("PENDING") || normalized.Contains("CREATED") || normalized.Contains("MISMATCH"))
            {
                return StatusWarningBackgroundBrush;
            }

            if (normalized.Contains("ACTIVE") || normalized.Contains("TRIAL"))
            {
                return StatusActiveBackgroundBrush;
            }

            return StatusNeutralBackgroundBrush;
        }

        /// <summary>
        /// This uses the same keyword groups and order as the background resolver. Changing one
        /// without the other would give the pill mismatched colours.
        /// </summary>
        private static Brush ResolveLicenseStatusPillForeground(string? rawStatus)
        {
            var normalized = (rawStatus ?? string.Empty).Trim().ToUpperInvariant();
            if (normalized.Contains("EXPIRED") || normalized.Contains("FAILED"))
            {
                return StatusDangerForegroundBrush;
            }

            if (normalized.Contains("PENDING") || normalized.Contains("CREATED") || normalized.Contains("MISMATCH"))
            {
                return StatusWarningForegroundBrush;
            }

            if (normalized.Contains("ACTIVE") || normalized.Contains("TRIAL"))
            {
                return StatusActiveForegroundBrush;
            }

            return StatusNeutralForegroundBrush;
        }

        /// <summary>
        /// Null gives neutral, a negative value gives the expired colour, 0 to 7 days give the
        /// warning colour, and more than 7 give the positive colour. This 7-day warning range is
        /// wider than the 5-day renewal window, so at 6 remaining paid days the text is amber while
        /// renewal is still locked.
        /// </summary>
        private static Brush ResolveDaysRemainingForeground(int? daysRemaining)
        {
            if (!daysRemaining.HasValue)
            {
                return DaysNeutralForegroundBrush;
            }

            if (daysRemaining.Value < 0)
            {
                return DaysExpiredForegroundBrush;
            }

            if (daysRemaining.Value <= 7)
            {
                return DaysWarningForegroundBrush;
            }

            return DaysPositiveForegroundBrush;
        }
    }
}
