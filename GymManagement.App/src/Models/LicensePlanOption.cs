namespace GymManagement.App.Models;

/// <summary>
/// A plan offered for purchase in Settings; DisplayName is what the plan picker shows.
/// </summary>
public class LicensePlanOption
{
    public string PlanId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public decimal Price { get; set; }
}
