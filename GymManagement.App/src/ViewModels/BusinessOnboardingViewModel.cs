/*
 * Drives the gym business-profile form, used both for first-time setup and for later editing; the
 * isEditMode constructor argument picks the mode once. The constructor seeds every field from a
 * LicenseInfo. SubmitCommand then runs SubmitAsync, which normalizes the inputs and validates them
 * in a fixed order, stopping at the first failure with a StatusMessage. When validation passes, it
 * sends a CompleteProfileRequest through LicenseApiService. A successful reply with an updated
 * license raises Completed, while CancelCommand raises Cancelled; IsBusy and the two acceptance
 * flags feed the commands' enabled state.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Threading.Tasks;
using GymManagement.App.Commands;
using GymManagement.App.Models;
using GymManagement.App.Licensing;

namespace GymManagement.App.ViewModels
{
    public class BusinessOnboardingViewModel : BaseViewModel
    {
        private const string TosUrl = "https://vendor.example/terms-of-service.html";
        private const string PrivacyUrl = "https://vendor.example/privacy-policy.html";
        private readonly LicenseApiService _licenseApiService;
        /// <summary>
        /// Kept for its LicenseId, which identifies the license whose profile the request
        /// completes.
        /// </summary>
        private readonly LicenseInfo _seedLicense;
        /// <summary>
        /// Fixed at construction; every mode-dependent property below reads only this flag, so none
        /// of them raises change notifications.
        /// </summary>
        private readonly bool _isEditMode;

        private string _gymName = string.Empty;
        private string _ownerName = string.Empty;
        private string _phoneNumber = string.Empty;
        private string _email = string.Empty;
        private string _gymAddress = string.Empty;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _pinCode = string.Empty;
        private string _gstin = string.Empty;
        private bool _includeGstin;
        private bool _acceptTos;
        private bool _acceptPrivacy;
        private bool _isBusy;
        private string _statusMessage = string.Empty;

        /// <summary>
        /// Raised only from SubmitAsync after the service reports success and returns a non-null
        /// license; Cancelled comes only from CancelCommand, which is enabled only in edit mode.
        /// </summary>
        public event Action<LicenseInfo>? Completed;
        public event Action? Cancelled;

        public string WindowTitle => _isEditMode ? "Edit Business Profile" : "Complete Business Setup";

        public string Description => _isEditMode
            ? "Update your gym business information."
            : "Please complete this one-time setup before using the app.";

        public string SubmitButtonText => _isEditMode ? "Save Profile" : "Complete Setup";

        public bool CanCancel => _isEditMode;
        public bool IsFirstTimeSetup => !_isEditMode;
        public bool IsEditMode => _isEditMode;
        public bool CanEditLockedBusinessFields => !_isEditMode;

        public string GymName
        {
            get => _gymName;
            set => SetProperty(ref _gymName, value);
        }

        public string OwnerName
        {
            get => _ownerName;
            set => SetProperty(ref _ownerName, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string GymAddress
        {
            get => _gymAddress;
            set => SetProperty(ref _gymAddress, value);
        }

        public string City
        {
            get => _city;
            set => SetProperty(ref _city, value);
        }

        public string State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public string PinCode
        {
            get => _pinCode;
            set => SetProperty(ref _pinCode, value);
        }

        public string Gstin
        {
            get => _gstin;
            set => SetProperty(ref _gstin, value);
        }

        public bool IncludeGstin
        {
            get => _includeGstin;
            set
            {
                // SetProperty's result gates the extra notification, so the dependent
                // IsGstinInputEnabled is re-read only on a real change.
                if (SetProperty(ref _includeGstin, value))
                {
                    OnPropertyChanged(nameof(IsGstinInputEnabled));
                }
            }
        }

        public bool IsGstinInputEnabled => IncludeGstin;

        public bool AcceptTos
        {
            get => _acceptTos;
            set
            {
                // Both acceptance setters notify the computed IsTermsAccepted and ask WPF's
                // CommandManager to re-query CanExecute, since CanSubmit depends on these flags in
                // first-time setup.
                if (SetProperty(ref _acceptTos, value))
                {
                    OnPropertyChanged(nameof(IsTermsAccepted));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool AcceptPrivacy
        {
            get => _acceptPrivacy;
            set
            {
                if (SetProperty(ref _acceptPrivacy, value))
                {
                    OnPropertyChanged(nameof(IsTermsAccepted));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Re-querying here lets CanSubmit disable submission while a request is in flight
                // and enable it again when the finally block clears the flag.
                if (SetProperty(ref _isBusy, value))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool IsTermsAccepted => AcceptTos && AcceptPrivacy;

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public RelayCommand SubmitCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand OpenTosCommand { get; }
        public RelayCommand OpenPrivacyCommand { get; }

        public BusinessOnboardingViewModel(LicenseInfo seedLicense, bool isEditMode)
        {
            _licenseApiService = new LicenseApiService();
            _seedLicense = seedLicense;
            _isEditMode = isEditMode;

            // Null license values become empty strings, so the bound fields and the later Trim
            // calls never see null.
            GymName = seedLicense.GymName ?? string.Empty;
            OwnerName = seedLicense.OwnerName ?? string.Empty;
            PhoneNumber = seedLicense.PhoneNumber ?? string.Empty;
            Email = seedLicense.Email ?? string.Empty;
            GymAddress = seedLicense.GymAddress ?? string.Empty;
            City = seedLicense.City ?? string.Empty;
            State = seedLicense.State ?? string.Empty;
            PinCode = seedLicense.PinCode ?? string.Empty;
            Gstin = seedLicense.Gstin ?? string.Empty;
            // GSTIN inclusion starts switched on only when the seed already holds a non-blank
            // GSTIN.
            IncludeGstin = !string.IsNullOrWhiteSpace(Gstin);
            // Acceptances start ticked only when editing a profile the license already marks
            // complete; first-time setup always starts unticked.
            AcceptTos = _isEditMode && seedLicense.IsProfileComplete;
            AcceptPrivacy = _isEditMode && seedLicense.IsProfileComplete;

            SubmitCommand = new RelayCommand(async _ => await SubmitAsync(), CanSubmit);
            CancelCommand = new RelayCommand(_ => Cancelled?.Invoke(), _ => CanCancel);
            OpenTosCommand = new RelayCommand(_ => OpenUrl(TosUrl), null);
            OpenPrivacyCommand = new RelayCommand(_ => OpenUrl(PrivacyUrl), null);
        }

        /// <summary>
        /// In edit mode submission is enabled whenever the form is not busy, even with the
        /// acceptances unticked, and SubmitAsync then rejects that case with a message; in
        /// first-time setup both boxes must be ticked.
        /// </summary>
        private bool CanSubmit(object? _)
        {
            if (IsBusy)
            {
                return false;
            }

            if (_isEditMode)
            {
                return true;
            }

            return IsTermsAccepted;
        }

        private async Task SubmitAsync()
        {
            // A call made while a request is already in flight does nothing.
            if (IsBusy)
            {
                return;
            }

            StatusMessage = string.Empty;

            // Text is trimmed, the email is lowercased, and the GSTIN is uppercased, or null when
            // it is not included.
            var gym = (GymName ?? string.Empty).Trim();
            var owner = (OwnerName ?? string.Empty).Trim();
            // NormalizePhone returns empty for any number it cannot accept, so a malformed phone
            // fails the required-field check below with the general fill-all message.
            var phone = NormalizePhone(PhoneNumber ?? string.Empty);
            var email = (Email ?? string.Empty).Trim().ToLowerInvariant();
            var address = (GymAddress ?? string.Empty).Trim();
            var city = (City ?? string.Empty).Trim();
            var state = (State ?? string.Empty).Trim();
            var pin = (PinCode ?? string.Empty).Trim();
            
            string? gstin = IncludeGstin ? (Gstin ?? string.Empty).Trim().ToUpperInvariant() : null;

            // Checks run in this order and stop at the first failure, leaving IsBusy false and the
            // request unsent.
            if (string.IsNullOrWhiteSpace(gym) || string.IsNullOrWhiteSpace(owner) || 
                string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(email) || 
                string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(city) || 
                string.IsNullOrWhiteSpace(state) || string.IsNullOrWhiteSpace(pin))
            {
                StatusMessage = "Please fill all required fields.";
                return;
            }

            if (!LooksLikeValidEmail(email))
            {
                StatusMessage = "Invalid email address.";
                return;
            }

            if (!IsValidPinCode(pin))
            {
                StatusMessage = "Invalid PIN code. It must be 6 digits.";
                return;
            }

            // An included but blank GSTIN skips the format check and is sent as an empty string.
            if (IncludeGstin && !string.IsNullOrWhiteSpace(gstin) && !IsValidGstin(gstin))
            {
                StatusMessage = "Invalid GSTIN format.";
                return;
            }

            if (!AcceptTos || !AcceptPrivacy)
            {
                StatusMessage = "You must accept Terms of Service and Privacy Policy.";
                return;
            }

            // Set only after all validation passes, so the busy state covers just the service
            // call.
            IsBusy = true;

            try
            {
                var request = new CompleteProfileRequest
                {
                    LicenseId = _seedLicense.LicenseId,
                    MachineIdHash = MachineIdGenerator.Generate(),
                    GymName = gym,
                    OwnerName = owner,
                    PhoneNumber = phone,
                    Email = email,
                    GymAddress = address,
                    City = city,
                    State = state,
                    PinCode = pin,
                    Gstin = IncludeGstin ? gstin : null,
                    AcceptTos = AcceptTos,
                    AcceptPrivacy = AcceptPrivacy
                };

                var (success, message, updated) = await _licenseApiService.CompleteProfileAsync(request);
                // A failed or empty reply shows the service's message and keeps the form open
                // without raising Completed.
                if (!success || updated == null)
                {
                    StatusMessage = message;
                    return;
                }

                Completed?.Invoke(updated);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Setup failed: {ex.Message}";
            }
            finally
            {
                // Runs on every exit from the try, including the early return on failure, so
                // IsBusy is always cleared.
                IsBusy = false;
            }
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute hands the URL to the operating system's default handler; any
                // launch failure is swallowed and nothing is shown.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch
            {
            }
        }

        private static string NormalizePhone(string input)
        {
            // Keeps digits only, strips a leading 91 from 12-digit input, then requires ten digits
            // starting with 6 to 9. Example: "+91 98765-43210" gives 919876543210, which loses its
            // 91 and returns 9876543210; "12345" returns empty.
            var digits = new string((input ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length == 12 && digits.StartsWith("91"))
            {
                digits = digits[2..];
            }

            return Regex.IsMatch(digits, "^[6-9][0-9]{9}$") ? digits : string.Empty;
        }

        private static bool IsValidPinCode(string pinCode)
        {
            // Exactly six ASCII digits: 560001 passes, 56 0001 fails.
            return Regex.IsMatch(pinCode ?? string.Empty, "^[0-9]{6}$");
        }

        private static bool IsValidGstin(string gstin)
        {
            // Standard GSTIN regex (15 chars)
            return Regex.IsMatch(gstin ?? string.Empty, "^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z][1-9A-Z]Z[0-9A-Z]$", RegexOptions.IgnoreCase);
        }

        private static bool LooksLikeValidEmail(string email)
        {
            try
            {
                var address = new System.Net.Mail.MailAddress(email);
                // The parsed Address must equal the whole input, ignoring case, which rejects
                // forms MailAddress would accept, such as a display name with the address in angle
                // brackets.
                return string.Equals(address.Address, email, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any parse failure, including empty input, counts as invalid.
                return false;
            }
        }
    }
}
