/*
 * Describes a gym plan with up to four fixed durations, each with its own enable flag and price,
 * plus a single DurationInDays and Price pair. GetDurationOptions turns these into a list of
 * PlanDurationOption values, using the single pair only when no tier applies. The Display
 * properties format each tier's price in rupees for table views.
 */
using System.Collections.Generic;
using System.Linq;

namespace GymManagement.Core.Models
{
    public class Plan
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public int DurationInDays { get; set; }

        public decimal Price { get; set; }
        public string? Description { get; set; }
        public int DurationInMonths { get; set; }

        public bool HasOneMonth { get; set; }

        public decimal OneMonthPrice { get; set; }

        public bool HasThreeMonths { get; set; }

        public decimal ThreeMonthsPrice { get; set; }

        public bool HasSixMonths { get; set; }

        public decimal SixMonthsPrice { get; set; }

        public bool HasTwelveMonths { get; set; }

        public decimal TwelveMonthsPrice { get; set; }

        /// <summary>
        /// Tiers are added shortest first, each only when enabled and priced above zero; months map
        /// to fixed day counts 1→30, 3→90, 6→180, 12→365.
        /// </summary>
        public IEnumerable<PlanDurationOption> GetDurationOptions()
        {
            var options = new List<PlanDurationOption>();

            if (HasOneMonth && OneMonthPrice > 0)
            {
                options.Add(new PlanDurationOption(1, 30, OneMonthPrice));
            }

            if (HasThreeMonths && ThreeMonthsPrice > 0)
            {
                options.Add(new PlanDurationOption(3, 90, ThreeMonthsPrice));
            }

            if (HasSixMonths && SixMonthsPrice > 0)
            {
                options.Add(new PlanDurationOption(6, 180, SixMonthsPrice));
            }

            if (HasTwelveMonths && TwelveMonthsPrice > 0)
            {
                options.Add(new PlanDurationOption(12, 365, TwelveMonthsPrice));
            }

            // Only when no tier qualifies does the plan's own duration and price yield a single
            // option; if either is zero or negative, the result is empty.
            if (!options.Any() && DurationInDays > 0 && Price > 0)
            {
                // Example: 60 days is past 31 but within 92, so it is labelled 3 months while
                // keeping 60 as its day count.
                var inferredMonths = DurationInDays switch
                {
                    <= 31 => 1,
                    <= 92 => 3,
                    <= 184 => 6,
                    _ => 12
                };

                options.Add(new PlanDurationOption(inferredMonths, DurationInDays, Price));
            }

            return options;
        }

        /// <summary>
        /// Depends only on the flag, so an enabled tier priced 0 shows "₹ 0" though
        /// GetDurationOptions omits it; N0 rounds to whole rupees with group separators.
        /// </summary>
        public string OneMonthDisplay =>
            HasOneMonth ? $"₹ {OneMonthPrice:N0}" : "-";

        public string ThreeMonthsDisplay =>
            HasThreeMonths ? $"₹ {ThreeMonthsPrice:N0}" : "-";

        public string SixMonthsDisplay =>
            HasSixMonths ? $"₹ {SixMonthsPrice:N0}" : "-";

        public string TwelveMonthsDisplay =>
            HasTwelveMonths ? $"₹ {TwelveMonthsPrice:N0}" : "-";

        public override string ToString()
        {
            return Name;
        }
    }
}
