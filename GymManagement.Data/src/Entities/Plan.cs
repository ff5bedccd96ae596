namespace GymManagement.Data.Entities;

public class Plan
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public int DurationInDays { get; set; }

    public decimal Price { get; set; }

    public bool IsActive { get; set; } = true;

    public bool HasOneMonth { get; set; }

    public decimal OneMonthPrice { get; set; }

    public bool HasThreeMonths { get; set; }

    public decimal ThreeMonthsPrice { get; set; }

    public bool HasSixMonths { get; set; }

    public decimal SixMonthsPrice { get; set; }

    public bool HasTwelveMonths { get; set; }

    public decimal TwelveMonthsPrice { get; set; }
}
