namespace GymManagement.Data;

/// <summary>
/// Empty type with no members; nothing in the project references it.
/// </summary>
public class DataMarker
{

}
