using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// Remembers which cloud notices were acknowledged, by id and last update time, in a JSON file
    /// in the data folder; a notice updated since shows again.
    /// </summary>
    public class NotificationStateStore
    {
        private readonly string _statePath = Path.Combine(AppPaths.BaseFolder, "notification-state.json");

        public bool IsAcknowledged(CloudNotification notice)
        {
            return Load().TryGetValue(notice.Id ?? string.Empty, out var acknowledgedUpdate) && acknowledgedUpdate == notice.UpdatedUtc;
        }

        public void MarkAcknowledged(CloudNotification notice)
        {
            var state = Load();
            state[notice.Id ?? string.Empty] = notice.UpdatedUtc;
            File.WriteAllText(_statePath, JsonSerializer.Serialize(state));
        }

        /// <summary>
        /// A missing or unreadable file counts as nothing acknowledged.
        /// </summary>
        private Dictionary<string, DateTime> Load()
        {
            try
            {
                return File.Exists(_statePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, DateTime>>(File.ReadAllText(_statePath)) ?? new()
                    : new();
            }
            catch
            {
                return new();
            }
        }
    }
}
