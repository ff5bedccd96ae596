namespace GymManagement.Data.Entities;

/// <summary>
/// Stored member row. ExpiryDate is kept as its own value and is not derived from the plan.
/// </summary>
public class Member
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string EmergencyContact { get; set; } = string.Empty;

    public string Gender { get; set; } = string.Empty;

    public DateTime? BirthDate { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime ExpiryDate { get; set; }

    public int PlanId { get; set; }

    /// <summary>
    /// May be null; PlanId alone holds the key.
    /// </summary>
    public Plan? Plan { get; set; }
}
