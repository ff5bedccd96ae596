using GymManagement.Core.Models;
using Xunit;

namespace GymManagement.Tests;

public class CoreModelTests
{
    [Fact]
    public void DurationOptions_OfferFlaggedAndPricedTiersInOrder()
    {
        var plan = new Plan
        {
            HasOneMonth = true, OneMonthPrice = 1000,
            HasThreeMonths = true, ThreeMonthsPrice = 0,
            HasSixMonths = false, SixMonthsPrice = 5000,
            HasTwelveMonths = true, TwelveMonthsPrice = 9000,
            DurationInDays = 30, Price = 1000
        };

        var options = plan.GetDurationOptions().ToList();

        Assert.Equal(new[] { (1, 30, 1000m), (12, 365, 9000m) },
            options.Select(o => (o.DurationInMonths, o.DurationInDays, o.Price)));
    }

    [Fact]
    public void DurationOptions_FallBackToPlanDaysAndPrice_OrStayEmpty()
    {
        var fallback = new Plan { DurationInDays = 100, Price = 2500 }.GetDurationOptions().Single();
        Assert.Equal((6, 100, 2500m), (fallback.DurationInMonths, fallback.DurationInDays, fallback.Price));

        Assert.Empty(new Plan { DurationInDays = 30, Price = 0 }.GetDurationOptions());
    }

    [Fact]
    public void Member_StaysActiveOnExpiryDay_AndExpiresTheDayAfter()
    {
        var today = new Member { ExpiryDate = DateTime.Today.AddHours(6) };
        var yesterday = new Member { ExpiryDate = DateTime.Today.AddDays(-1) };

        Assert.Equal(("Active", 0), (today.Status, today.RemainingDays));
        Assert.Equal(("Expired", -1), (yesterday.Status, yesterday.RemainingDays));
    }
}
