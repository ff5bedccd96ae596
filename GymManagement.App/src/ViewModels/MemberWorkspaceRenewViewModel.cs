/*
 * Drives the renewal form: it lists the plan's durations, preselects the first, and shows the
 * chosen one's price and the resulting expiry date. Changing the selection raises Amount and
 * NewExpiryDate together. Confirm passes the chosen duration to the caller's callback and is
 * disabled while nothing is selected. Nothing is saved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GymManagement.App.Commands;
using GymManagement.App.Services;
using GymManagement.Core.Models;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// The renewal workspace: the member's plan durations, the chosen one's amount and the new
    /// expiry. Confirm hands the chosen duration back to the member list, which saves it.
    /// </summary>
    public class MemberWorkspaceRenewViewModel : BaseViewModel
    {
        private readonly Member _member;
        private PlanDurationOption? _selectedDurationOption;

        public string MemberName => _member.Name;

        public string PlanName { get; }

        public DateTime CurrentExpiryDate => _member.ExpiryDate;

        public IReadOnlyList<PlanDurationOption> DurationOptions { get; }

        /// <summary>
        /// With no options, SelectedDurationOption stays null, so this text shows and Confirm stays
        /// disabled.
        /// </summary>
        public string Message => DurationOptions.Count == 0
            ? "No duration options are configured for this plan."
            : string.Empty;

        public PlanDurationOption? SelectedDurationOption
        {
            get => _selectedDurationOption;
            set
            {
                if (!SetProperty(ref _selectedDurationOption, value))
                    return;

                OnPropertyChanged(nameof(Amount));
                OnPropertyChanged(nameof(NewExpiryDate));
            }
        }

        public decimal? Amount => SelectedDurationOption?.Price;

        /// <summary>
        /// MemberRenewalPolicy works out the date from the member, the chosen days and today. It is
        /// recomputed on every read.
        /// </summary>
        public DateTime? NewExpiryDate => SelectedDurationOption == null
            ? null
            : MemberRenewalPolicy.CalculateRenewedExpiry(_member, SelectedDurationOption.DurationInDays, DateTime.Today);

        public RelayCommand ConfirmCommand { get; }
        public RelayCommand CancelCommand { get; }

        public MemberWorkspaceRenewViewModel(Member member, Plan plan, Action<PlanDurationOption> onConfirm, Action onCancel)
        {
            _member = member;
            PlanName = plan.Name;
            DurationOptions = plan.GetDurationOptions().ToList();
            // Set through the backing field during construction, so no change notification is
            // raised.
            _selectedDurationOption = DurationOptions.FirstOrDefault();

            ConfirmCommand = new RelayCommand(
                _ => { if (SelectedDurationOption != null) onConfirm(SelectedDurationOption); },
                _ => SelectedDurationOption != null);
            CancelCommand = new RelayCommand(_ => onCancel());
        }
    }
}
