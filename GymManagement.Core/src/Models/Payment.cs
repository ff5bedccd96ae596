/*
 * Records one payment by a member: amount, date, a free-text type, and the duration bought in
 * months and days.
 */
namespace GymManagement.Core.Models;

public class Payment
{
    public int Id { get; set; }

    public int MemberId { get; set; }

    public decimal Amount { get; set; }

    public DateTime Date { get; set; }

    public string Type { get; set; } = string.Empty;

    public int DurationInMonths { get; set; }
    public int DurationInDays { get; set; }
}
