using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// One row of the payments list: the payment with the name of the member who paid.
    /// </summary>
    public class PaymentListItem
    {
        public string MemberName { get; init; } = string.Empty;
        public DateTime Date { get; init; }
        public decimal Amount { get; init; }
        public string Type { get; init; } = string.Empty;
        public int DurationInMonths { get; init; }
    }

    /// <summary>
    /// Backs the payments screen: every payment newest first, filtered by the search text on member
    /// name or payment type, with the total of the rows shown.
    /// </summary>
    public class PaymentsViewModel : BaseViewModel
    {
        private readonly List<PaymentListItem> _allPayments;
        private ObservableCollection<PaymentListItem> _payments = new();
        private string _searchText = string.Empty;
        private decimal _totalAmount;

        public ObservableCollection<PaymentListItem> Payments
        {
            get => _payments;
            private set => SetProperty(ref _payments, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                    ApplyFilter();
            }
        }

        public decimal TotalAmount
        {
            get => _totalAmount;
            private set => SetProperty(ref _totalAmount, value);
        }

        public PaymentsViewModel()
        {
            var memberNames = new MemberService().GetAll().ToDictionary(m => m.Id, m => m.Name);

            // Payments are kept after their member is deleted, so a missing id still gets a row.
            _allPayments = new PaymentService().GetAll()
                .OrderByDescending(p => p.Date)
                .ThenByDescending(p => p.Id)
                .Select(p => new PaymentListItem
                {
                    MemberName = memberNames.TryGetValue(p.MemberId, out var name) ? name : "Deleted member",
                    Date = p.Date,
                    Amount = p.Amount,
                    Type = p.Type,
                    DurationInMonths = p.DurationInMonths
                })
                .ToList();

            ApplyFilter();
        }

        private void ApplyFilter()
        {
            var search = SearchText.Trim();
            var shown = string.IsNullOrEmpty(search)
                ? _allPayments
                : _allPayments.Where(p =>
                    p.MemberName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    p.Type.Contains(search, StringComparison.OrdinalIgnoreCase));

            Payments = new ObservableCollection<PaymentListItem>(shown);
            TotalAmount = Payments.Sum(p => p.Amount);
        }
    }
}
