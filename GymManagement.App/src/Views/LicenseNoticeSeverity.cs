/*
 * Two severities; Info is the default value, 0.
 */
namespace GymManagement.App.Views;

public enum LicenseNoticeSeverity
{
    Info,
    Warning
}
