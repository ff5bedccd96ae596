/*
 * These enums set no explicit values, so each member's underlying number is its position, starting
 * at 0.
 */
namespace GymManagement.App.Models;

public enum MemberAddMode
{
    NewSignup,
    ExistingImport
}

public enum MemberWorkspaceMode
{
    None,
    Add,
    Profile,
    Renew
}

public enum WhatsAppMessageEventType
{
    Welcome,
    Reminder7Days,
    Reminder3Days,
    ExpiryDay,
    RenewalSuccess
}
