namespace GymManagement.Data.Entities;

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
