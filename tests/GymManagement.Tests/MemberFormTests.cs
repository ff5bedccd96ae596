/*
 * Drives the member form view model through its two add modes, an edit and its validation, then
 * reads the database through the services to see what Save stored. AddPlans resets the schema with
 * one inactive plan and one active plan offering one-month and three-month prices. This gives the
 * form's plan list and price lookups both cases.
 */
using GymManagement.App.Models;
using GymManagement.App.ViewModels;
using GymManagement.Data.Services;
using Xunit;
using CoreMember = GymManagement.Core.Models.Member;
using CorePlan = GymManagement.Core.Models.Plan;

namespace GymManagement.Tests;

public class MemberFormTests
{
    private static CorePlan AddPlans()
    {
        DataTests.FreshSchema();
        var plans = new PlanService();
        plans.Add(new CorePlan { Name = "Old", DurationInDays = 30, Price = 500, IsActive = false });
        plans.Add(new CorePlan { Name = "Gold", DurationInDays = 30, Price = 1000, HasOneMonth = true, OneMonthPrice = 1000, HasThreeMonths = true, ThreeMonthsPrice = 2700 });
        return plans.GetAll().Single(p => p.Name == "Gold");
    }

    [Fact]
    public void NewSignup_AddsMemberFromTodayAndRecordsPayment()
    {
        var gold = AddPlans();
        var closed = 0;
        // CloseAction runs on a successful save, and the counter shows it ran exactly once.
        var vm = new MemberFormViewModel(null, MemberAddMode.NewSignup) { CloseAction = () => closed++ };
        Assert.Equal(new[] { "Gold" }, vm.Plans.Select(p => p.Name));

        vm.Name = " Asha ";
        vm.Phone = "9876543210";
        // A past start date is set on purpose, because a new signup is stored from today anyway.
        vm.StartDate = DateTime.Today.AddDays(-40);
        vm.SelectedPlan = vm.Plans[0];
        vm.SelectedDurationOption = vm.DurationOptions.Single(o => o.DurationInMonths == 3);
        vm.Save();

        var member = Assert.Single(new MemberService().GetAll());
        // The name is trimmed, and the three-month option sets expiry to today plus 90 days. The
        // payment takes that option's 2700 price, 3 months and 90 days.
        Assert.Equal((1, "Asha", gold.Id, DateTime.Today, DateTime.Today.AddDays(90)),
            (closed, member.Name, member.PlanId, member.StartDate, member.ExpiryDate));
        var payment = Assert.Single(new PaymentService().GetAll());
        Assert.Equal((member.Id, 2700m, 3, 90), (payment.MemberId, payment.Amount, payment.DurationInMonths, payment.DurationInDays));
    }

    [Fact]
    public void ExistingImport_StartsOnChosenDateWithoutPayment()
    {
        AddPlans();
        var vm = new MemberFormViewModel(null, MemberAddMode.ExistingImport) { Name = "Ravi", Phone = "9123456780" };
        vm.SelectedPlan = vm.Plans[0];
        vm.StartDate = new DateTime(2025, 1, 10);
        // An import keeps the chosen start, and expiry follows 30 days later with no duration
        // option picked.
        Assert.Equal(new DateTime(2025, 2, 9), vm.ExpiryDate);

        vm.Save();

        var member = Assert.Single(new MemberService().GetAll());
        Assert.Equal((new DateTime(2025, 1, 10), new DateTime(2025, 2, 9)), (member.StartDate, member.ExpiryDate));
        Assert.Empty(new PaymentService().GetAll());
    }

    [Fact]
    public void Edit_UpdatesOwnFieldsKeepsDatesAndDeactivatedPlan()
    {
        AddPlans();
        var old = new PlanService().GetAll().Single(p => p.Name == "Old");
        var members = new MemberService();
        members.Add(new CoreMember { Name = "Meena", Phone = "9000000001", PlanId = old.Id, StartDate = new DateTime(2024, 5, 1), ExpiryDate = new DateTime(2024, 5, 31) });
        // Editing ignores the add mode passed in. The member's plan is inactive, so it is absent
        // from the list and no plan is selected.
        var vm = new MemberFormViewModel(members.GetAll().Single(), MemberAddMode.NewSignup) { CloseAction = () => { } };
        Assert.Null(vm.SelectedPlan);

        vm.Name = "Meena K";
        vm.EmergencyContact = "9000000002";
        vm.Gender = null!;
        // Save keeps the existing plan and dates, stores a null gender as an empty string, and
        // records no payment.
        vm.Save();

        var member = Assert.Single(new MemberService().GetAll());
        Assert.Equal(("Meena K", "9000000002", "", old.Id, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31)),
            (member.Name, member.EmergencyContact, member.Gender, member.PlanId, member.StartDate, member.ExpiryDate));
        Assert.Empty(new PaymentService().GetAll());
    }

    [Fact]
    public void Save_RefusesMissingNameBadPhoneOrMissingPlan()
    {
        AddPlans();
        var closed = false;
        var vm = new MemberFormViewModel(null, MemberAddMode.NewSignup) { Phone = "9876543210", CloseAction = () => closed = true };

        // Checks run in the order name, phone, plan. Each failure sets a message without closing
        // the form or storing a member.
        vm.Save();
        Assert.Equal("Please enter the member's name.", vm.ErrorMessage);

        vm.Name = "Asha";
        // Nine digits, an embedded space and eleven digits are all refused.
        foreach (var phone in new[] { "987654321", "98765 4321", "98765432100" })
        {
            vm.Phone = phone;
            vm.Save();
            Assert.Equal("Please enter a 10-digit phone number.", vm.ErrorMessage);
        }

        vm.Phone = "9876543210";
        vm.Save();
        Assert.Equal("Please select a plan and its duration.", vm.ErrorMessage);

        Assert.False(closed);
        Assert.Empty(new MemberService().GetAll());
    }
}
