/*
 * Reads and writes the PIN lock settings file, and every object it loads or saves goes through one
 * normalizing step so the timeout and hash fields hold usable values. Load and Save share the
 * single path fixed at construction.
 */
using System;
using System.IO;
using System.Text.Json;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// Persists the PIN lock settings as JSON under the app base folder; loads always return
    /// a usable object, falling back to defaults.
    /// </summary>
    public sealed class SecurityPinSettingsStore
    {
        private readonly string _settingsPath;

        public SecurityPinSettingsStore()
        {
            _settingsPath = Path.Combine(AppPaths.BaseFolder, "security-pin.settings.json");
        }

        public SecurityPinSettings Load()
        {
            try
            {
                if (!File.Exists(_settingsPath))
                    return CreateDefault();

                var json = File.ReadAllText(_settingsPath);
                // A JSON literal null deserializes to null, so the default is substituted before
                // normalizing; unreadable or malformed files land in the catch instead.
                return Normalize(JsonSerializer.Deserialize<SecurityPinSettings>(json) ?? CreateDefault());
            }
            catch
            {
                return CreateDefault();
            }
        }

        public void Save(SecurityPinSettings settings)
        {
            // Normalize edits the caller's object in place, so after Save it holds the clamped
            // values; write errors are not caught here and reach the caller.
            var json = JsonSerializer.Serialize(Normalize(settings), new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_settingsPath, json);
        }

        private static SecurityPinSettings Normalize(SecurityPinSettings settings)
        {
            if (settings == null)
                return CreateDefault();

            // Example: 2 becomes 5, 45 becomes 30, and 10 stays 10.
            settings.TimeoutMinutes = Math.Clamp(settings.TimeoutMinutes, 5, 30);
            settings.PinHash ??= string.Empty;
            settings.PinSalt ??= string.Empty;
            return settings;
        }

        private static SecurityPinSettings CreateDefault()
        {
            return new SecurityPinSettings
            {
                IsEnabled = false,
                TimeoutMinutes = 10,
                PinHash = string.Empty,
                PinSalt = string.Empty
            };
        }
    }
}
