/*
 * Exercises the SQLite data layer against the single database file at AppPaths.DatabasePath.
 * DeleteDatabase and FreshSchema, which other test classes also call, reset that file. The tests
 * then check schema creation and seeding, the upgrade of a database left at the first migration,
 * and adding, reading, updating and deleting through the member, plan and payment services.
 */
using GymManagement.Data.Context;
using GymManagement.Data.Seed;
using GymManagement.Data.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;
using CoreMember = GymManagement.Core.Models.Member;
using CorePayment = GymManagement.Core.Models.Payment;
using CorePlan = GymManagement.Core.Models.Plan;

namespace GymManagement.Tests;

public class DataTests
{
    /// <summary>
    /// Removes the shared test database so the test starts from no file at all.
    /// </summary>
    internal static void DeleteDatabase()
    {
        // Pooled connections can keep the file open, so they are released first to let the delete
        // go through.
        SqliteConnection.ClearAllPools();
        File.Delete(AppPaths.DatabasePath);
    }

    /// <summary>
    /// A database brought up to the model, as MainWindow does at start.
    /// </summary>
    internal static void FreshSchema()
    {
        DeleteDatabase();
        // InitializeSchema adds no seed rows, unlike Initialize, so later tests start from empty
        // tables and can assert single rows.
        using var context = new GymDbContext();
        DbInitializer.InitializeSchema(context);
    }

    private static HashSet<string> Columns(GymDbContext context, string table)
        => context.Database.SqlQueryRaw<string>("SELECT name AS Value FROM pragma_table_info({0})", table).ToHashSet();

    [Fact]
    public void Initialize_CreatesSchemaAndSeedsOnce()
    {
        DeleteDatabase();

        using (var context = new GymDbContext())
            DbInitializer.Initialize(context);

        using (var context = new GymDbContext())
        {
            Assert.Contains("PlanId", Columns(context, "Members"));
            Assert.Contains("TwelveMonthsPrice", Columns(context, "Plans"));
            Assert.Contains("DurationInDays", Columns(context, "Payments"));
            // Seeding gives 5 plans and 120 members, and the second Initialize on the same
            // database must leave the 120 members as they are.
            Assert.Equal((5, 120), (context.Plans.Count(), context.Members.Count()));

            DbInitializer.Initialize(context);
        }

        Assert.Equal(120, new MemberService().GetAll().Count());
    }

    [Fact]
    public void InitializeSchema_UpgradesDatabaseAtInitialCreate()
    {
        DeleteDatabase();
        using (var context = new GymDbContext())
        {
            // Builds the database only up to the first migration and stores a member in the old
            // shape, with a whole-number Plan column instead of PlanId.
            context.GetService<IMigrator>().Migrate("20260130160231_InitialCreate");
            context.Database.ExecuteSqlRaw("INSERT INTO Members (Name, Phone, Plan) VALUES ('Ravi', '9876500001', 3)");
        }

        using (var context = new GymDbContext())
        {
            // Applies every later migration to that existing file, leaving none pending.
            DbInitializer.InitializeSchema(context);
            Assert.Empty(context.Database.GetPendingMigrations());
        }

        using (var context = new GymDbContext())
        {
            var columns = Columns(context, "Members");
            Assert.Contains("PlanId", columns);
            Assert.DoesNotContain("Plan", columns);
            Assert.Contains("ExpiryDate", columns);
            Assert.Contains("IsActive", Columns(context, "Plans"));
        }

        var member = Assert.Single(new MemberService().GetAll());
        // The old Plan value 3 carries over as PlanId 3, and the upgrade provides an active plan
        // named "Plan 3" for it.
        Assert.Equal(("Ravi", 3, "Plan 3", true), (member.Name, member.PlanId, member.Plan!.Name, member.Plan.IsActive));
    }

    [Fact]
    public void MemberService_AddsReadsWithPlanUpdatesAndDeletes()
    {
        FreshSchema();
        var plans = new PlanService();
        plans.Add(new CorePlan { Name = "Gold", DurationInDays = 30, Price = 1500 });
        var planId = plans.GetAll().Single().Id;
        var service = new MemberService();
        var member = new CoreMember
        {
            Name = "Asha", Phone = "9876543210", PlanId = planId,
            StartDate = new DateTime(2026, 1, 1), ExpiryDate = new DateTime(2026, 1, 31)
        };

        service.Add(member);
        // Add writes the generated key back onto the same object, which the later Update and
        // Delete calls use.
        Assert.NotEqual(0, member.Id);
        // Each read goes through a new service instance, so the check does not depend on the
        // instance that made the change.
        var stored = Assert.Single(new MemberService().GetAll());
        Assert.Equal(("Asha", "Gold", 1500m), (stored.Name, stored.Plan!.Name, stored.Plan.Price));

        member.Name = "Asha K";
        member.ExpiryDate = new DateTime(2026, 3, 1);
        service.Update(member);
        stored = new MemberService().GetAll().Single();
        Assert.Equal(("Asha K", new DateTime(2026, 3, 1)), (stored.Name, stored.ExpiryDate));

        service.Delete(member.Id);
        Assert.Empty(new MemberService().GetAll());
    }

    [Fact]
    public void PlanService_AddsUpdatesDeactivatesAndActivates()
    {
        FreshSchema();
        var service = new PlanService();
        service.Add(new CorePlan { Name = "Silver", DurationInDays = 30, Price = 1000, HasOneMonth = true, OneMonthPrice = 1000 });
        var plan = service.GetAll().Single();

        plan.Name = "Silver Plus";
        plan.HasSixMonths = true;
        plan.SixMonthsPrice = 5400;
        service.Update(plan);
        var updated = new PlanService().GetById(plan.Id)!;
        // Update keeps the plan active and stores the newly offered six-month price.
        Assert.Equal(("Silver Plus", true, 5400m, true), (updated.Name, updated.HasSixMonths, updated.SixMonthsPrice, updated.IsActive));

        service.Deactivate(plan.Id);
        Assert.False(new PlanService().GetById(plan.Id)!.IsActive);
        service.Activate(plan.Id);
        Assert.True(new PlanService().GetById(plan.Id)!.IsActive);

        Assert.Null(service.GetById(plan.Id + 100));
    }

    [Fact]
    public void PaymentService_AddsAndListsPayments()
    {
        FreshSchema();
        var service = new PaymentService();
        // No member has id 7, and the payment is stored and read back anyway.
        service.Add(new CorePayment
        {
            MemberId = 7, Amount = 3200, Date = new DateTime(2026, 5, 2), Type = "New",
            DurationInMonths = 3, DurationInDays = 90
        });

        var payment = Assert.Single(new PaymentService().GetAll());
        Assert.Equal((7, 3200m, "New", 3, 90), (payment.MemberId, payment.Amount, payment.Type, payment.DurationInMonths, payment.DurationInDays));
    }
}
