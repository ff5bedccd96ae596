using System;
using GymManagement.Core.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// A membership can be renewed in its last 7 days or after it has expired; the new expiry
    /// counts from the current expiry while that is today or later, else from today.
    /// </summary>
    public static class MemberRenewalPolicy
    {
        private const int RenewalWindowDays = 7;

        public static bool CanRenew(Member member)
        {
            return member.RemainingDays <= RenewalWindowDays;
        }

        public static string GetRenewalWindowMessage()
        {
            return "Renewal is available only in the last 7 days before expiry.";
        }

        public static DateTime GetRenewalBaseDate(Member member, DateTime today)
        {
            return member.ExpiryDate.Date >= today.Date ? member.ExpiryDate.Date : today.Date;
        }

        public static DateTime CalculateRenewedExpiry(Member member, int days, DateTime today)
        {
            return GetRenewalBaseDate(member, today).AddDays(days);
        }
    }
}
