/*
 * Sends one WhatsApp template message through an HTTP messaging API and turns the reply into an
 * InteraktSendResult. InteraktTemplateMessage carries the recipient and template fields.
 * SendTemplateAsync checks the key and template name, then posts a JSON body with a Basic
 * authorization header through one shared HttpClient. It reads the reply back through the private
 * InteraktResponse shape.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GymManagement.App.Services
{
    public sealed class InteraktSendResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public string MessageId { get; set; } = string.Empty;
    }

    public sealed class InteraktTemplateMessage
    {
        /// <summary>
        /// Sent separately from PhoneNumber; this default applies when a caller sets only the
        /// number.
        /// </summary>
        public string CountryCode { get; set; } = "+91";
        public string PhoneNumber { get; set; } = string.Empty;
        public string CallbackData { get; set; } = string.Empty;
        public string TemplateName { get; set; } = string.Empty;
        public string LanguageCode { get; set; } = "en";
        /// <summary>
        /// Sent in list order as the template's body placeholder values.
        /// </summary>
        public List<string> BodyValues { get; set; } = new();
    }

    public class InteraktWhatsAppClient
    {
        /// <summary>
        /// One static client serves all instances and calls, with a 20-second limit on each
        /// request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(20)
        };

        /// <summary>
        /// Read from the environment on every send, so changing the variable affects later calls;
        /// when it is unset, the built-in public endpoint is used.
        /// </summary>
        private static string Endpoint => Environment.GetEnvironmentVariable("GYM_INTERAKT_ENDPOINT") ?? "https://api.interakt.ai/v1/public/message/";
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// A missing key or template name returns a failed result and sends no request. Header
        /// parsing errors, network failures, timeouts and cancellation are not caught here and
        /// reach the caller as exceptions. A 2xx reply counts as success only when the body's
        /// result field is true.
        /// </summary>
        public async Task<InteraktSendResult> SendTemplateAsync(
            string apiKey,
            InteraktTemplateMessage message,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                return new InteraktSendResult
                {
                    Success = false,
                    Message = "Interakt API key is missing."
                };
            }

            if (string.IsNullOrWhiteSpace(message.TemplateName))
            {
                return new InteraktSendResult
                {
                    Success = false,
                    Message = "Template name is missing."
                };
            }

            using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint);
            // A key stored with its "Basic " prefix is used as is; otherwise the prefix is added,
            // so both stored forms work.
            var authHeader = apiKey.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)
                ? apiKey
                : $"Basic {apiKey}";

            request.Headers.Authorization = AuthenticationHeaderValue.Parse(authHeader);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var payload = new
            {
                countryCode = message.CountryCode,
                phoneNumber = message.PhoneNumber,
                type = "Template",
                callbackData = message.CallbackData,
                template = new
                {
                    name = message.TemplateName,
                    languageCode = message.LanguageCode,
                    bodyValues = message.BodyValues
                }
            };

            // Default serializer options keep the anonymous type's property names exactly as
            // written, which gives the camelCase names of the request body.
            var json = JsonSerializer.Serialize(payload);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            using var response = await Client.SendAsync(request, cancellationToken);
            var responseText = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The raw body is included, so the caller sees the service's own error text beside
                // the status code.
                return new InteraktSendResult
                {
                    Success = false,
                    Message = $"Interakt HTTP {(int)response.StatusCode}: {responseText}"
                };
            }

            try
            {
                // A body of literal null parses to null and becomes a failed "Unknown response."
                // result.
                var parsed = JsonSerializer.Deserialize<InteraktResponse>(responseText, JsonOptions);
                return new InteraktSendResult
                {
                    Success = parsed?.Result ?? false,
                    Message = parsed?.Message ?? "Unknown response.",
                    MessageId = parsed?.Id ?? string.Empty
                };
            }
            catch
            {
                return new InteraktSendResult
                {
                    Success = false,
                    Message = "Interakt response parsing failed."
                };
            }
        }

        private sealed class InteraktResponse
        {
            public bool Result { get; set; }
            public string Message { get; set; } = string.Empty;
            public string Id { get; set; } = string.Empty;
        }
    }
}
