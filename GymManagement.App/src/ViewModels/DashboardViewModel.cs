using System;
using System.Collections.Generic;
using System.Linq;
using GymManagement.Core.Enums;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels;

/// <summary>
/// Member counts by the member list's filter rules, and this month's revenue against last month.
/// Its commands and sparkline points live in DashboardViewModel.Commands.cs, so this part stays
/// free of WPF types.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Below this width the revenue grid has no room for the sparkline.
    /// </summary>
    private const double SparklineMinWidth = 700;
    private const int SparklineMonths = 6;

    private readonly Action<MemberFilterType> _openMembers;
    private bool _isRevenueSparklineVisible = true;

    public int TotalMembers { get; }
    public int ActiveMembers { get; }
    public int ExpiredMembers { get; }
    public int ExpiringSoonMembers { get; }
    public int NewThisMonthMembers { get; }

    public decimal RevenueThisMonth { get; }
    public string RevenueGrowthText { get; }

    /// <summary>
    /// Revenue of the last months up to this one, oldest first.
    /// </summary>
    public IReadOnlyList<decimal> RecentMonthsRevenue { get; }

    public bool IsRevenueSparklineVisible
    {
        get => _isRevenueSparklineVisible;
        private set => SetProperty(ref _isRevenueSparklineVisible, value);
    }

    /// <summary>
    /// openMembers opens the member list with a filter; the cards call it.
    /// </summary>
    public DashboardViewModel(Action<MemberFilterType> openMembers)
    {
        _openMembers = openMembers;

        var members = new MemberService().GetAll().ToList();
        var firstDayThisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var firstDayNextMonth = firstDayThisMonth.AddMonths(1);

        // Same rules as MemberListViewModel.LoadMembers, so a card's count matches the list it opens.
        TotalMembers = members.Count;
        ActiveMembers = members.Count(m => m.RemainingDays >= 0);
        ExpiredMembers = members.Count(m => m.RemainingDays < 0);
        ExpiringSoonMembers = members.Count(m => m.RemainingDays >= 0 && m.RemainingDays <= 5);
        NewThisMonthMembers = members.Count(m => m.StartDate >= firstDayThisMonth && m.StartDate < firstDayNextMonth);

        var payments = new PaymentService().GetAll().ToList();
        decimal MonthTotal(DateTime monthStart) =>
            payments.Where(p => p.Date >= monthStart && p.Date < monthStart.AddMonths(1)).Sum(p => p.Amount);

        RecentMonthsRevenue = Enumerable.Range(0, SparklineMonths)
            .Select(i => MonthTotal(firstDayThisMonth.AddMonths(i - SparklineMonths + 1)))
            .ToList();
        RevenueThisMonth = RecentMonthsRevenue[^1];
        var lastMonth = RecentMonthsRevenue[^2];
        RevenueGrowthText = lastMonth == 0
            ? "No revenue last month to compare"
            : $"{(RevenueThisMonth - lastMonth) / lastMonth * 100:+0.0;-0.0;0.0}% vs last month";
    }

    public void UpdateRevenueSparklineVisibility(double width)
    {
        IsRevenueSparklineVisible = width >= SparklineMinWidth;
    }
}
