namespace GymManagement.Data;

/// <summary>
/// Empty type with no members; nothing in the shown code references it.
/// </summary>
public class DataMarker
{

}
