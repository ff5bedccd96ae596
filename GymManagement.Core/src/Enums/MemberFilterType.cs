/*
 * Lists five ways a member list can be narrowed.
 */
namespace GymManagement.Core.Enums;

public enum MemberFilterType
{
    All,
    ActiveOnly,
    ExpiredOnly,
    ExpiringSoon,
    NewThisMonth
}
