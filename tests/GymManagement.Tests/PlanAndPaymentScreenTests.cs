/*
 * Tests the plan form's save and validation rules and the payments list view model's ordering,
 * naming and search. Plan prices are entered as text, and a duration counts only when its flag is
 * set and its price is above zero. The payments test builds members and payments through the
 * services and reads them back through a new view model.
 */
using GymManagement.App.ViewModels;
using GymManagement.Data.Services;
using Xunit;
using CoreMember = GymManagement.Core.Models.Member;
using CorePayment = GymManagement.Core.Models.Payment;

namespace GymManagement.Tests;

public class PlanAndPaymentScreenTests
{
    [Fact]
    public void PlanForm_AddsThenEditsPlanPricedFromShortestOfferedDuration()
    {
        DataTests.FreshSchema();
        var closed = 0;
        var add = new PlanFormViewModel
        {
            Name = " Gold ",
            OneMonthPriceText = "999",
            HasSixMonths = true, SixMonthsPriceText = "4800",
            HasThreeMonths = true, ThreeMonthsPriceText = "2500",
            CloseAction = () => closed++
        };

        // The one-month text is filled but its flag is off, so three months is the shortest
        // offered duration. The plan gets 90 days and the 2500 price, and the name is trimmed.
        add.Save();

        var plan = Assert.Single(new PlanService().GetAll());
        Assert.Equal((1, "Gold", 90, 2500m, true, false), (closed, plan.Name, plan.DurationInDays, plan.Price, plan.IsActive, plan.HasOneMonth));

        // Editing a deactivated plan keeps it deactivated; a newly offered shorter duration sets the price.
        new PlanService().Deactivate(plan.Id);
        var edit = new PlanFormViewModel(new PlanService().GetById(plan.Id)!) { CloseAction = () => closed++ };
        // The edit form reloads every stored price text, including the one-month price that was
        // never offered.
        Assert.Equal(("2500", "999"), (edit.ThreeMonthsPriceText, edit.OneMonthPriceText));
        edit.HasOneMonth = true;
        edit.OneMonthPriceText = "1000.5";

        // The one-month duration gives 30 days and its 1000.5 price, with the decimal part kept
        // from the text.
        edit.Save();

        plan = Assert.Single(new PlanService().GetAll());
        Assert.Equal((2, 30, 1000.5m, false), (closed, plan.DurationInDays, plan.Price, plan.IsActive));
    }

    [Fact]
    public void PlanForm_RefusesWithoutNameOrPricedOfferedDuration()
    {
        DataTests.FreshSchema();
        var closed = false;
        var vm = new PlanFormViewModel { HasOneMonth = true, OneMonthPriceText = "800", CloseAction = () => closed = true };

        vm.Save();
        Assert.Equal("Enter a plan name.", vm.ErrorMessage);

        // A flagged duration priced at zero and a priced duration left unflagged offer nothing.
        vm = new PlanFormViewModel { Name = "Basic", HasOneMonth = true, OneMonthPriceText = "0", ThreeMonthsPriceText = "2000", CloseAction = () => closed = true };
        vm.Save();
        Assert.Equal("Offer at least one duration with a price above zero.", vm.ErrorMessage);

        Assert.False(closed);
        Assert.Empty(new PlanService().GetAll());
    }

    [Fact]
    public void Payments_ListNewestFirstWithNamesAndFilterWithTotal()
    {
        DataTests.FreshSchema();
        new PlanService().Add(new GymManagement.Core.Models.Plan { Name = "Gold", DurationInDays = 30, Price = 1200 });
        var planId = new PlanService().GetAll().Single().Id;
        var members = new MemberService();
        CoreMember Add(string name)
        {
            var m = new CoreMember { Name = name, PlanId = planId, StartDate = DateTime.Today, ExpiryDate = DateTime.Today.AddDays(30) };
            members.Add(m);
            return m;
        }
        var asha = Add("Asha");
        var ravi = Add("Ravi");
        var gone = Add("Gone");
        // Deleting this member leaves its later payment in place, listed under "Deleted member".
        members.Delete(gone.Id);

        var payments = new PaymentService();
        payments.Add(new CorePayment { MemberId = asha.Id, Amount = 1200, Date = new DateTime(2026, 1, 5), Type = "New Signup" });
        payments.Add(new CorePayment { MemberId = gone.Id, Amount = 300, Date = new DateTime(2026, 3, 1), Type = "New Signup" });
        payments.Add(new CorePayment { MemberId = ravi.Id, Amount = 500, Date = new DateTime(2026, 2, 9), Type = "Renewal" });

        var vm = new PaymentsViewModel();
        // Payments are listed newest date first, and the total 1200 + 300 + 500 = 2000 covers
        // every listed payment.
        Assert.Equal(new[] { "Deleted member", "Ravi", "Asha" }, vm.Payments.Select(p => p.MemberName));
        Assert.Equal(2000m, vm.TotalAmount);

        // Search ignores case and matches the payment type here. Below, it matches the member name
        // once the surrounding spaces are trimmed, and the total follows the filtered rows.
        vm.SearchText = "renewal";
        Assert.Equal(("Ravi", 500m), (Assert.Single(vm.Payments).MemberName, vm.TotalAmount));

        vm.SearchText = " ASH ";
        Assert.Equal(("Asha", 1200m), (Assert.Single(vm.Payments).MemberName, vm.TotalAmount));
    }
}
