/*
 * Checks that the dashboard view model derives member counts, monthly revenue, growth text and a
 * six-month revenue series from rows added through the data services, and that it hides its
 * sparkline below a set width. Each test resets the schema first and builds the view model only
 * after the rows exist.
 */
using GymManagement.App.ViewModels;
using GymManagement.Data.Services;
using Xunit;
using CoreMember = GymManagement.Core.Models.Member;
using CorePayment = GymManagement.Core.Models.Payment;
using CorePlan = GymManagement.Core.Models.Plan;

namespace GymManagement.Tests;

public class DashboardTests
{
    private static readonly DateTime MonthStart = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    private static void AddPayments(params (DateTime Date, decimal Amount)[] payments)
    {
        var service = new PaymentService();
        foreach (var (date, amount) in payments)
            service.Add(new CorePayment { MemberId = 1, Amount = amount, Date = date, Type = "New Signup" });
    }

    [Fact]
    public void Dashboard_CountsByMemberListRulesAndComparesRevenueWithLastMonth()
    {
        DataTests.FreshSchema();
        new PlanService().Add(new CorePlan { Name = "Gold", DurationInDays = 30, Price = 1000 });
        var planId = new PlanService().GetAll().Single().Id;
        var today = DateTime.Today;
        var members = new MemberService();
        foreach (var (start, expiry) in new[]
        {
            (MonthStart.AddMonths(-2), today.AddDays(-1)),  // expired
            (MonthStart.AddDays(-1), today),                // active, expiring today
            (MonthStart, today.AddDays(5)),                 // active, expiring, new this month
            (MonthStart.AddMonths(1), today.AddDays(6)),    // active, starts next month
        })
            members.Add(new CoreMember { Name = "M", PlanId = planId, StartDate = start, ExpiryDate = expiry });
        // This month holds 1500 plus 500 at its last tick, which makes 2000, and the 700 at the
        // start of next month is left out. Against last month's 1600, growth is 400 / 1600 = 25%,
        // and the 999 from six months back falls before the series begins.
        AddPayments((MonthStart, 1500), (MonthStart.AddMonths(1).AddTicks(-1), 500), (MonthStart.AddMonths(-1), 1600),
            (MonthStart.AddMonths(-6), 999), (MonthStart.AddMonths(1), 700));

        var vm = new DashboardViewModel(_ => { });

        // Expiries today and five days ahead count as expiring soon, but six days ahead does not.
        // Only the start on the month's first day counts as new.
        Assert.Equal((4, 3, 1, 2, 1), (vm.TotalMembers, vm.ActiveMembers, vm.ExpiredMembers, vm.ExpiringSoonMembers, vm.NewThisMonthMembers));
        Assert.Equal(2000m, vm.RevenueThisMonth);
        Assert.Equal("+25.0% vs last month", vm.RevenueGrowthText);
        Assert.Equal(new[] { 0m, 0m, 0m, 0m, 1600m, 2000m }, vm.RecentMonthsRevenue);
    }

    [Fact]
    public void Dashboard_GrowthWithoutOrBelowLastMonth_AndSparklineHiddenWhenNarrow()
    {
        DataTests.FreshSchema();
        AddPayments((MonthStart, 300));
        var vm = new DashboardViewModel(_ => { });
        Assert.Equal("No revenue last month to compare", vm.RevenueGrowthText);

        // Against 600 last month, this month's 300 gives -300 / 600 = -50%.
        AddPayments((MonthStart.AddMonths(-1), 600));
        vm = new DashboardViewModel(_ => { });
        Assert.Equal("-50.0% vs last month", vm.RevenueGrowthText);

        // 700 is the narrowest width that shows the sparkline.
        vm.UpdateRevenueSparklineVisibility(699);
        Assert.False(vm.IsRevenueSparklineVisible);
        vm.UpdateRevenueSparklineVisibility(700);
        Assert.True(vm.IsRevenueSparklineVisible);
    }
}
