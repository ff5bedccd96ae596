/*
 * Fetches cloud notices with one GET whose query carries the licence id, the machine id and the
 * app version, each URL-escaped. A non-2xx status, a null deserialization or any exception yields
 * a result holding only a message, because Success defaults to false. On a 2xx with a readable
 * body, the deserialized object is returned as it is, so its Success and Message come from the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    public sealed class NotificationApiResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public List<CloudNotification> Notifications { get; set; } = new();
    }

    /// <summary>
    /// Fetches the notices the vendor cloud holds for this licence and app version. Never throws:
    /// any failure comes back with Success false and no notices.
    /// </summary>
    public class NotificationApiService
    {
        /// <summary>
        /// Shared across the process with a 20-second timeout; a request that runs longer throws,
        /// and the catch reports it.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient
        {
            BaseAddress = new Uri("https://vendor.example/api/"),
            Timeout = TimeSpan.FromSeconds(20)
        };

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        public async Task<NotificationApiResult> GetNotificationsAsync(string licenseId, string machineId, string appVersion)
        {
            try
            {
                var path = "notifications?licenseId=" + Uri.EscapeDataString(licenseId) +
                           "&machineId=" + Uri.EscapeDataString(machineId) +
                           "&appVersion=" + Uri.EscapeDataString(appVersion);
                using var response = await Client.GetAsync(path);
                if (!response.IsSuccessStatusCode)
                    return new NotificationApiResult { Message = $"Notification server returned {(int)response.StatusCode} {response.ReasonPhrase}." };

                // A malformed body throws JsonException, and the outer catch reports it with the
                // same reach-failure prefix.
                var result = JsonSerializer.Deserialize<NotificationApiResult>(await response.Content.ReadAsStringAsync(), JsonOptions);
                if (result == null)
                    return new NotificationApiResult { Message = "Notification server sent no data." };

                // A body that sends the list as null would leave Notifications null; this keeps
                // the list enumerable for callers.
                result.Notifications ??= new List<CloudNotification>();
                return result;
            }
            catch (Exception ex)
            {
                return new NotificationApiResult { Message = "Could not reach notification server: " + ex.Message };
            }
        }
    }
}
