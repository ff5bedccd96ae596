using GymManagement.Data.Context;
using GymManagement.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace GymManagement.Data.Seed;

public static class DbInitializer
{
    public static void InitializeSchema(GymDbContext context)
    {
        context.Database.Migrate();
        EnsurePlanPresetColumns(context);
        EnsurePaymentDurationColumns(context);
    }

    public static void Initialize(GymDbContext context)
    {
        InitializeSchema(context);

        // If any plan or any member already exists, all seeding is skipped, so partial data is
        // never topped up.
        if (context.Plans.Any() || context.Members.Any())
            return;

        SeedPlans(context);
        // Saving here gives the plans their database-generated Ids, which SeedMembers reads back
        // when it loads the plans.
        context.SaveChanges();

        SeedMembers(context);
        context.SaveChanges();
    }

    private static void EnsurePlanPresetColumns(GymDbContext context)
    {
        // Case-insensitive matching, because SQLite treats column names without regard to case.
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddColumnIfMissing(string columnName, string columnTypeSql)
        {
            // The column is recorded as present after the ALTER, so a second request for the same
            // name issues no second ALTER.
            if (existing.Contains(columnName)) return;
            context.Database.ExecuteSqlRaw($"ALTER TABLE Plans ADD COLUMN {columnName} {columnTypeSql};");
            existing.Add(columnName);
        }

        using var conn = context.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open) conn.Open();
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "PRAGMA table_info(Plans);";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                existing.Add(reader.GetString(1));
        }

        AddColumnIfMissing("HasOneMonth", "INTEGER NOT NULL DEFAULT 0");
        AddColumnIfMissing("OneMonthPrice", "TEXT NOT NULL DEFAULT 0");

        AddColumnIfMissing("HasThreeMonths", "INTEGER NOT NULL DEFAULT 0");
        AddColumnIfMissing("ThreeMonthsPrice", "TEXT NOT NULL DEFAULT 0");

        AddColumnIfMissing("HasSixMonths", "INTEGER NOT NULL DEFAULT 0");
        AddColumnIfMissing("SixMonthsPrice", "TEXT NOT NULL DEFAULT 0");

        AddColumnIfMissing("HasTwelveMonths", "INTEGER NOT NULL DEFAULT 0");
        AddColumnIfMissing("TwelveMonthsPrice", "TEXT NOT NULL DEFAULT 0");

        // IsActive defaults to 1, so plans that existed before the column was added count as
        // active.
        AddColumnIfMissing("IsActive", "INTEGER NOT NULL DEFAULT 1");
    }

    private static void EnsurePaymentDurationColumns(GymDbContext context)
    {
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddColumnIfMissing(string columnName, string columnTypeSql)
        {
            if (existing.Contains(columnName)) return;
            context.Database.ExecuteSqlRaw($"ALTER TABLE Payments ADD COLUMN {columnName} {columnTypeSql};");
            existing.Add(columnName);
        }

        using var conn = context.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open) conn.Open();
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "PRAGMA table_info(Payments);";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                existing.Add(reader.GetString(1));
        }

        // No Payments table yet: nothing to alter.
        if (existing.Count == 0) return;

        // Payment rows that existed before these columns were added get 0 for both durations.
        AddColumnIfMissing("DurationInMonths", "INTEGER NOT NULL DEFAULT 0");
        AddColumnIfMissing("DurationInDays", "INTEGER NOT NULL DEFAULT 0");
    }

    private static void SeedPlans(GymDbContext context)
    {
        var plans = new List<Plan>
        {
            new()
            {
                // In each sample plan, Price equals the preset price for its base duration. For
                // example, Cardio Basic is 30 days at 1200, the same as OneMonthPrice, and
                // Bodybuilding Advanced is 90 days at 5500, the same as ThreeMonthsPrice. Presets
                // that are turned off carry a price of 0.
                Name = "Cardio Basic",
                DurationInDays = 30,
                Price = 1200,
                HasOneMonth = true,
                OneMonthPrice = 1200,
                HasThreeMonths = true,
                ThreeMonthsPrice = 3200,
                HasSixMonths = true,
                SixMonthsPrice = 6000,
                HasTwelveMonths = true,
                TwelveMonthsPrice = 11000
            },
            new()
            {
                Name = "Weight Loss Pro",
                DurationInDays = 30,
                Price = 1500,
                HasOneMonth = true,
                OneMonthPrice = 1500,
                HasThreeMonths = true,
                ThreeMonthsPrice = 4100,
                HasSixMonths = true,
                SixMonthsPrice = 7600,
                HasTwelveMonths = false,
                TwelveMonthsPrice = 0
            },
            new()
            {
                Name = "Bodybuilding Advanced",
                DurationInDays = 90,
                Price = 5500,
                HasOneMonth = false,
                OneMonthPrice = 0,
                HasThreeMonths = true,
                ThreeMonthsPrice = 5500,
                HasSixMonths = true,
                SixMonthsPrice = 10000,
                HasTwelveMonths = true,
                TwelveMonthsPrice = 18500
            },
            new()
            {
                Name = "Annual Elite",
                DurationInDays = 365,
                Price = 10000,
                HasOneMonth = false,
                OneMonthPrice = 0,
                HasThreeMonths = false,
                ThreeMonthsPrice = 0,
                HasSixMonths = true,
                SixMonthsPrice = 6200,
                HasTwelveMonths = true,
                TwelveMonthsPrice = 10000
            },
            new()
            {
                Name = "Student Fitness",
                DurationInDays = 30,
                Price = 900,
                HasOneMonth = true,
                OneMonthPrice = 900,
                HasThreeMonths = true,
                ThreeMonthsPrice = 2400,
                HasSixMonths = true,
                SixMonthsPrice = 4500,
                HasTwelveMonths = false,
                TwelveMonthsPrice = 0
            }
        };

        // The plans are only tracked here; Initialize saves them.
        context.Plans.AddRange(plans);
    }

    private static void SeedMembers(GymDbContext context)
    {
        var random = new Random();
        // Loads the saved plans with their generated Ids, so that each member's PlanId refers to a
        // real row.
        var allPlans = context.Plans.ToList();

        string[] firstNames =
        {
            "Rahul","Arjun","Sameer","Imran","Karan",
            "Rohan","Danish","Sidharth","Ayaan","Vivek",
            "Manav","Taha","Yash","Aditya","Harsh",
            "Zaid","Kabir","Rehan","Dev","Aman"
        };

        string[] lastNames =
        {
            "Sharma","Mehta","Khan","Ali","Verma",
            "Das","Qureshi","Jain","Malik","Gupta",
            "Singh","Kapoor","Rao","Ansari","Chopra"
        };

        var members = new List<Member>();

        var start2024 = new DateTime(2024, 1, 1);
        var end2026 = new DateTime(2026, 12, 31);

        // Builds 120 members, each with a random start date and a random plan. With 20 first names
        // and 15 last names there are 300 possible names, so duplicates are possible.
        for (int i = 0; i < 120; i++)
        {
            var startDate = RandomDate(random, start2024, end2026);

            var plan = allPlans[random.Next(allPlans.Count)];

            // Phone is "98" followed by a number from 10000000 to 99999998, because the upper
            // bound of Next is exclusive, which gives 10 digits. Expiry is the start date plus the
            // plan's days: a start on 2025-03-01 with a 90-day plan expires on 2025-05-30.
            var member = new Member
            {
                Name = $"{firstNames[random.Next(firstNames.Length)]} {lastNames[random.Next(lastNames.Length)]}",
                Phone = "98" + random.Next(10000000, 99999999),
                StartDate = startDate,
                PlanId = plan.Id,
                ExpiryDate = startDate.AddDays(plan.DurationInDays)
            };

            members.Add(member);
        }

        context.Members.AddRange(members);
    }

    private static DateTime RandomDate(Random random, DateTime start, DateTime end)
    {
        // From 2024-01-01 to 2026-12-31 the range is 1095 days. Next(1095) returns 0 to 1094, so
        // the latest start date is 2026-12-30, one day before the end date.
        int range = (end - start).Days;
        return start.AddDays(random.Next(range));
    }
}
