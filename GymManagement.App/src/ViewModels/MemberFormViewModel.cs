/*
 * Backs the member form: the bound fields, the active plans and the chosen plan's durations.
 * ExpiryDate is recomputed whenever the duration or the start date changes. Picking a plan refills
 * DurationOptions and selects its first entry. Save checks the name and phone, then either updates
 * the existing member with its stored dates or adds a new one. A new sign-up also records a
 * payment and starts a welcome WhatsApp send. CloseAction, set by the view, closes the form after
 * a successful save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GymManagement.App.Models;
using GymManagement.App.Services;
using GymManagement.Core.Models;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// Adds a member (new sign-up or import from prior records) when given no member, and edits
    /// the given member's own fields otherwise; an edit keeps the member's dates.
    /// </summary>
    public partial class MemberFormViewModel : BaseViewModel
    {
        private readonly MemberService _memberService = new MemberService();
        private readonly PaymentService _paymentService = new PaymentService();
        /// <summary>
        /// Null means the form adds a member. Otherwise it is the member being edited, and it
        /// supplies the Id and the dates kept on update.
        /// </summary>
        private readonly Member? _member;
        private readonly MemberAddMode _mode;

        private string _name = string.Empty;
        private string _phone = string.Empty;
        private string _emergencyContact = string.Empty;
        private string _gender = string.Empty;
        private DateTime? _birthDate;
        private Plan? _selectedPlan;
        private PlanDurationOption? _selectedDurationOption;
        /// <summary>
        /// Used only for an import, because Save always starts a new sign-up today.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private string _errorMessage = string.Empty;

        /// <summary>
        /// Save invokes this only after a successful write. Cancel invokes it every time.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// Only a member imported from prior records takes a chosen start date; a new sign-up
        /// starts today.
        /// </summary>
        public bool CanChooseStartDate => _member == null && _mode == MemberAddMode.ExistingImport;

        public IReadOnlyList<string> GenderOptions { get; } = new[] { "Male", "Female", "Other" };

        /// <summary>
        /// Only plans marked active, loaded once in the constructor.
        /// </summary>
        public ObservableCollection<Plan> Plans { get; }

        public ObservableCollection<PlanDurationOption> DurationOptions { get; } = new();

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public string EmergencyContact
        {
            get => _emergencyContact;
            set => SetProperty(ref _emergencyContact, value);
        }

        public string Gender
        {
            get => _gender;
            // A combo box without a matching item may hand back null.
            set => SetProperty(ref _gender, value ?? string.Empty);
        }

        public DateTime? BirthDate
        {
            get => _birthDate;
            set => SetProperty(ref _birthDate, value);
        }

        public Plan? SelectedPlan
        {
            get => _selectedPlan;
            set
            {
                // Reselecting the same plan stops here, so the chosen duration is not reset.
                if (!SetProperty(ref _selectedPlan, value))
                    return;

                DurationOptions.Clear();
                if (value != null)
                {
                    foreach (var option in value.GetDurationOptions())
                        DurationOptions.Add(option);
                }
                // Becomes null when the plan is cleared or has no durations, and in turn raises
                // ExpiryDate.
                SelectedDurationOption = DurationOptions.FirstOrDefault();
            }
        }

        public PlanDurationOption? SelectedDurationOption
        {
            get => _selectedDurationOption;
            set
            {
                if (SetProperty(ref _selectedDurationOption, value))
                    OnPropertyChanged(nameof(ExpiryDate));
            }
        }

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (SetProperty(ref _startDate, value))
                    OnPropertyChanged(nameof(ExpiryDate));
            }
        }

        /// <summary>
        /// Days are added to the start date, as for renewals; null until a duration is chosen.
        /// </summary>
        public DateTime? ExpiryDate => SelectedDurationOption == null
            ? null
            : StartDate.Date.AddDays(SelectedDurationOption.DurationInDays);

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public MemberFormViewModel(Member? member, MemberAddMode mode)
        {
            _member = member;
            _mode = mode;
            Plans = new ObservableCollection<Plan>(new PlanService().GetAll().Where(p => p.IsActive));

            if (member != null)
            {
                // Backing fields are written directly, bypassing SetProperty. The plan, by
                // contrast, goes through its setter so that its durations are filled.
                _name = member.Name;
                _phone = member.Phone;
                _emergencyContact = member.EmergencyContact;
                _gender = member.Gender;
                _birthDate = member.BirthDate;
                // The edited member's start date only fills the form; Save writes back the stored
                // one.
                _startDate = member.StartDate;
                // A deactivated plan is not offered; the member keeps it unless another is chosen.
                SelectedPlan = Plans.FirstOrDefault(p => p.Id == member.PlanId);
            }
        }

        public void Save()
        {
            ErrorMessage = string.Empty;
            // Trimmed copies are checked and saved, while the bound fields keep what was typed.
            var name = Name.Trim();
            var phone = Phone.Trim();

            if (name.Length == 0)
            {
                ErrorMessage = "Please enter the member's name.";
                return;
            }

            // Requires exactly ten ASCII digits with nothing else. For example, "12345 67890"
            // fails because of the inner space, and so does any country-code prefix.
            if (phone.Length != 10 || !phone.All(char.IsAsciiDigit))
            {
                ErrorMessage = "Please enter a 10-digit phone number.";
                return;
            }

            try
            {
                // An edit saves before the plan check, so a member whose plan is inactive can
                // still be edited. In that case the plan falls back to the stored PlanId.
                if (_member != null)
                {
                    // A fresh Member is sent to Update, and _member itself is never modified.
                    _memberService.Update(new Member
                    {
                        Id = _member.Id,
                        Name = name,
                        Phone = phone,
                        EmergencyContact = EmergencyContact.Trim(),
                        Gender = Gender,
                        BirthDate = BirthDate,
                        PlanId = SelectedPlan?.Id ?? _member.PlanId,
                        StartDate = _member.StartDate,
                        ExpiryDate = _member.ExpiryDate
                    });
                    CloseAction?.Invoke();
                    return;
                }

                if (SelectedPlan == null || SelectedDurationOption == null)
                {
                    ErrorMessage = "Please select a plan and its duration.";
                    return;
                }

                var duration = SelectedDurationOption;
                // An import takes the date part of the chosen start date, while a new sign-up
                // ignores StartDate and uses today.
                var startDate = _mode == MemberAddMode.NewSignup ? DateTime.Today : StartDate.Date;
                // Expiry is the start date plus DurationInDays, the same sum ExpiryDate shows, so
                // the saved date matches the form.
                var newMember = new Member
                {
                    Name = name,
                    Phone = phone,
                    EmergencyContact = EmergencyContact.Trim(),
                    Gender = Gender,
                    BirthDate = BirthDate,
                    PlanId = SelectedPlan.Id,
                    StartDate = startDate,
                    ExpiryDate = startDate.AddDays(duration.DurationInDays)
                };
                // The payment below reads newMember.Id after this call.
                _memberService.Add(newMember);

                // A member imported from prior records paid before and was welcomed before.
                if (_mode == MemberAddMode.NewSignup)
                {
                    // Records the chosen duration's price as a "New" payment, stamped with the
                    // current time and the duration's months and days.
                    _paymentService.Add(new Payment
                    {
                        MemberId = newMember.Id,
                        Amount = duration.Price,
                        Date = DateTime.Now,
                        Type = "New",
                        DurationInMonths = duration.DurationInMonths,
                        DurationInDays = duration.DurationInDays
                    });
                    // The task is discarded. SendWelcomeAsync catches its own failures, so Save
                    // neither waits for the send nor fails because of it.
                    _ = WhatsAppNotificationService.Instance.SendWelcomeAsync(newMember);
                }

                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps nested exceptions so the innermost message is shown.
                // The form stays open for another try.
                ErrorMessage = "Could not save the member: " + ex.GetBaseException().Message;
            }
        }
    }
}
