using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GymManagement.App.Licensing;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// Persists the WhatsApp settings as JSON under the app base folder. The API key is written
    /// only AES-encrypted under a key derived from this machine's id, so the file is useless on
    /// another machine or user account.
    /// </summary>
    public sealed class WhatsAppSettingsStore
    {
        private readonly string _settingsPath;

        public WhatsAppSettingsStore()
        {
            _settingsPath = Path.Combine(AppPaths.BaseFolder, "whatsapp.settings.json");
        }

        /// <summary>
        /// Defaults when the file is missing or unreadable; templates are never null.
        /// </summary>
        public WhatsAppSettings Load()
        {
            try
            {
                if (!File.Exists(_settingsPath))
                    return new WhatsAppSettings();

                var json = File.ReadAllText(_settingsPath);
                return Normalize(JsonSerializer.Deserialize<WhatsAppSettings>(json) ?? new WhatsAppSettings());
            }
            catch
            {
                return new WhatsAppSettings();
            }
        }

        /// <summary>
        /// Replaces any key already in the settings with the given plain key, encrypted; a blank
        /// key is stored as empty.
        /// </summary>
        public void Save(WhatsAppSettings settings, string apiKey)
        {
            settings.EncryptedApiKey = Encrypt(apiKey?.Trim() ?? string.Empty);
            var json = JsonSerializer.Serialize(Normalize(settings), new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_settingsPath, json);
        }

        /// <summary>
        /// Empty when no key is stored or it cannot be decrypted here (e.g. another machine).
        /// </summary>
        public string DecryptApiKeyOrEmpty(WhatsAppSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settings.EncryptedApiKey))
                return string.Empty;

            try
            {
                var data = Convert.FromBase64String(settings.EncryptedApiKey);
                using var aes = CreateAes();
                var plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
                return Encoding.UTF8.GetString(plain);
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string Encrypt(string apiKey)
        {
            if (apiKey.Length == 0)
                return string.Empty;

            using var aes = CreateAes();
            var iv = RandomNumberGenerator.GetBytes(16);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(apiKey), iv);
            // Stored as base64 of IV followed by ciphertext.
            var data = new byte[iv.Length + cipher.Length];
            iv.CopyTo(data, 0);
            cipher.CopyTo(data, iv.Length);
            return Convert.ToBase64String(data);
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("GymManagement.WhatsApp:" + MachineIdGenerator.Generate()));
            return aes;
        }

        private static WhatsAppSettings Normalize(WhatsAppSettings settings)
        {
            // A file with a null or missing entry still gives usable values.
            settings.CountryCode ??= "+91";
            settings.EncryptedApiKey ??= string.Empty;
            settings.WelcomeTemplate ??= new WhatsAppTemplateConfig();
            settings.Reminder7DaysTemplate ??= new WhatsAppTemplateConfig();
            settings.Reminder3DaysTemplate ??= new WhatsAppTemplateConfig();
            settings.ExpiryDayTemplate ??= new WhatsAppTemplateConfig();
            settings.RenewalSuccessTemplate ??= new WhatsAppTemplateConfig();
            return settings;
        }
    }
}
