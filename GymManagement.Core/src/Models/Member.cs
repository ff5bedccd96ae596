/*
 * Holds a member's record; RemainingDays and Status are recomputed against today's date on every
 * read rather than stored.
 */
namespace GymManagement.Core.Models
{
    public class Member
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public DateTime StartDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// Counts whole calendar days, ignoring time of day: expiry tomorrow gives 1, today 0,
        /// yesterday -1.
        /// </summary>
        public int RemainingDays => (ExpiryDate.Date - DateTime.Today).Days;

        /// <summary>
        /// A member whose expiry date is today still counts as Active.
        /// </summary>
        public string Status => ExpiryDate.Date < DateTime.Today ? "Expired" : "Active";

        public string Phone { get; set; } = string.Empty;

        public string EmergencyContact { get; set; } = string.Empty;

        public string Gender { get; set; } = string.Empty;

        public DateTime? BirthDate { get; set; }

        public int PlanId { get; set; }

        public Plan? Plan { get; set; }
    }
}
