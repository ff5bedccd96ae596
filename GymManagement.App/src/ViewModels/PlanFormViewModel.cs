using System;
using System.Globalization;
using System.Linq;
using GymManagement.Core.Models;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// Backs the add and edit plan forms. Its commands live in PlanFormViewModel.Commands.cs, so
    /// this part stays free of WPF types.
    /// </summary>
    public partial class PlanFormViewModel : BaseViewModel
    {
        private readonly PlanService _service = new PlanService();
        private readonly Plan? _editingPlan;

        private string _name = string.Empty;
        private bool _hasOneMonth;
        private string _oneMonthPriceText = string.Empty;
        private bool _hasThreeMonths;
        private string _threeMonthsPriceText = string.Empty;
        private bool _hasSixMonths;
        private string _sixMonthsPriceText = string.Empty;
        private bool _hasTwelveMonths;
        private string _twelveMonthsPriceText = string.Empty;
        private string _errorMessage = string.Empty;

        /// <summary>
        /// Called after a successful save and on cancel; the owner closes the form and reloads.
        /// </summary>
        public Action? CloseAction { get; set; }

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public bool HasOneMonth { get => _hasOneMonth; set => SetProperty(ref _hasOneMonth, value); }
        public string OneMonthPriceText { get => _oneMonthPriceText; set => SetProperty(ref _oneMonthPriceText, value); }
        public bool HasThreeMonths { get => _hasThreeMonths; set => SetProperty(ref _hasThreeMonths, value); }
        public string ThreeMonthsPriceText { get => _threeMonthsPriceText; set => SetProperty(ref _threeMonthsPriceText, value); }
        public bool HasSixMonths { get => _hasSixMonths; set => SetProperty(ref _hasSixMonths, value); }
        public string SixMonthsPriceText { get => _sixMonthsPriceText; set => SetProperty(ref _sixMonthsPriceText, value); }
        public bool HasTwelveMonths { get => _hasTwelveMonths; set => SetProperty(ref _hasTwelveMonths, value); }
        public string TwelveMonthsPriceText { get => _twelveMonthsPriceText; set => SetProperty(ref _twelveMonthsPriceText, value); }
        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        public PlanFormViewModel()
        {
        }

        public PlanFormViewModel(Plan plan)
        {
            _editingPlan = plan;
            Name = plan.Name;
            HasOneMonth = plan.HasOneMonth;
            OneMonthPriceText = FormatPrice(plan.OneMonthPrice);
            HasThreeMonths = plan.HasThreeMonths;
            ThreeMonthsPriceText = FormatPrice(plan.ThreeMonthsPrice);
            HasSixMonths = plan.HasSixMonths;
            SixMonthsPriceText = FormatPrice(plan.SixMonthsPrice);
            HasTwelveMonths = plan.HasTwelveMonths;
            TwelveMonthsPriceText = FormatPrice(plan.TwelveMonthsPrice);
        }

        /// <summary>
        /// Adds or updates the plan and then calls CloseAction; on a validation or save failure it
        /// sets ErrorMessage and keeps the form open.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorMessage = "Enter a plan name.";
                return;
            }

            var plan = new Plan
            {
                Id = _editingPlan?.Id ?? 0,
                Name = Name.Trim(),
                IsActive = _editingPlan?.IsActive ?? true,
                HasOneMonth = HasOneMonth,
                OneMonthPrice = ParsePrice(OneMonthPriceText),
                HasThreeMonths = HasThreeMonths,
                ThreeMonthsPrice = ParsePrice(ThreeMonthsPriceText),
                HasSixMonths = HasSixMonths,
                SixMonthsPrice = ParsePrice(SixMonthsPriceText),
                HasTwelveMonths = HasTwelveMonths,
                TwelveMonthsPrice = ParsePrice(TwelveMonthsPriceText)
            };

            // With DurationInDays still zero, the options are exactly the flagged durations priced
            // above zero, shortest first.
            var shortest = plan.GetDurationOptions().FirstOrDefault();
            if (shortest == null)
            {
                ErrorMessage = "Offer at least one duration with a price above zero.";
                return;
            }

            plan.DurationInDays = shortest.DurationInDays;
            plan.Price = shortest.Price;

            try
            {
                if (_editingPlan == null)
                    _service.Add(plan);
                else
                    _service.Update(plan);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unable to save plan: " + ex.Message;
                return;
            }

            ErrorMessage = string.Empty;
            CloseAction?.Invoke();
        }

        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// The price boxes accept only digits and one '.', so the invariant culture reads them;
        /// blank or unreadable text counts as zero.
        /// </summary>
        private static decimal ParsePrice(string text)
        {
            return decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value)
                ? value
                : 0m;
        }

        private static string FormatPrice(decimal price)
        {
            return price > 0 ? price.ToString("0.##", CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
