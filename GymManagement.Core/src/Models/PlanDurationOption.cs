/*
 * Carries one purchasable duration with its price and a display label; ToString returns the label
 * so lists show it directly.
 */
namespace GymManagement.Core.Models
{
    public class PlanDurationOption
    {
        public PlanDurationOption()
        {
        }

        public PlanDurationOption(int durationInMonths, int durationInDays, decimal price)
        {
            DurationInMonths = durationInMonths;
            DurationInDays = durationInDays;
            Price = price;
        }

        public int DurationInMonths { get; set; }

        public int DurationInDays { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Example: months 3, price 1500 gives "3 Months - ₹ 1,500" in an en-US culture; 1 month
        /// gets no "s".
        /// </summary>
        public string Label =>
            $"{DurationInMonths} Month{(DurationInMonths > 1 ? "s" : string.Empty)} - ₹ {Price:N0}";

        public override string ToString() => Label;
    }
}
