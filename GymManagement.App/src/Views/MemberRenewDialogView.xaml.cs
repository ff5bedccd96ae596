/*
 * A modal window that shows a member's plan and current expiry, lets the user pick a renewal
 * duration, and previews its price and the resulting expiry date. The constructor builds the
 * option list and selects its first entry. Confirm puts the chosen option in
 * SelectedDurationOption and sets DialogResult to true; cancel sets it to false and leaves the
 * property null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GymManagement.App.Services;
using GymManagement.Core.Models;

namespace GymManagement.App.Views
{
    public partial class MemberRenewDialogView : Window
    {
        private readonly List<PlanDurationOption> _options;
        private readonly DateTime _renewalBaseDate;

        public PlanDurationOption? SelectedDurationOption { get; private set; }

        public MemberRenewDialogView(Member member, Plan plan)
        {
            InitializeComponent();

            MemberNameValue.Text = member.Name;
            PlanNameValue.Text = plan.Name;
            CurrentExpiryValue.Text = member.ExpiryDate.ToString("dd MMM yyyy");

            // Computed once when the dialog opens, so every preview adds days to the same base.
            // For example, a 1 Jan base with a 30-day option previews 31 Jan.
            _renewalBaseDate = MemberRenewalPolicy.GetRenewalBaseDate(member, DateTime.Today);

            _options = plan.GetDurationOptions().ToList();
            // The fallback is used only when the plan lists no options and has a positive duration
            // and price. It becomes a single one-month option.
            if (_options.Count == 0 && plan.DurationInDays > 0 && plan.Price > 0)
            {
                _options.Add(new PlanDurationOption(1, plan.DurationInDays, plan.Price));
            }

            DurationCombo.ItemsSource = _options;

            if (_options.Count > 0)
            {
                DurationCombo.SelectedIndex = 0;
            }
            else
            {
                ValidationText.Text = "No duration options are configured for this plan.";
                ValidationText.Visibility = Visibility.Visible;
            }
        }

        private void DurationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears any earlier "select a duration" message once the selection changes.
            ValidationText.Visibility = Visibility.Collapsed;

            if (DurationCombo.SelectedItem is not PlanDurationOption option)
                return;

            DurationValue.Text = $"{option.DurationInMonths} month(s) ({option.DurationInDays} days)";
            AmountValue.Text = $"INR {option.Price:N0}";
            NewExpiryValue.Text = _renewalBaseDate.AddDays(option.DurationInDays).ToString("dd MMM yyyy");
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached with no selection when the option list is empty.
            if (DurationCombo.SelectedItem is not PlanDurationOption option)
            {
                ValidationText.Text = "Please select a duration.";
                ValidationText.Visibility = Visibility.Visible;
                return;
            }

            // Callers should read this only after the dialog reports true.
            SelectedDurationOption = option;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
