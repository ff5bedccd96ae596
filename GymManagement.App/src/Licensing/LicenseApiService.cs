/*
 * Wraps each licence endpoint as one JSON POST or GET, and all of them go through one shared
 * sender. The sender turns any response into a LicenseApiResult: a 2xx with a readable body is
 * returned as deserialized, and anything else becomes a failure carrying the server's message or
 * the status line. All endpoints share the one result shape, so members an endpoint does not send
 * keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using GymManagement.App.Models;

namespace GymManagement.App.Licensing;

/// <summary>
/// One answer of the licence cloud; each call fills the members its caller reads.
/// </summary>
public class LicenseApiResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public LicenseInfo? License { get; set; }
    public List<LicensePlanOption> Plans { get; set; } = new();
    public string OrderRef { get; set; } = string.Empty;
    public string PaymentUrl { get; set; } = string.Empty;
    public string PaymentStatus { get; set; } = string.Empty;
}

/// <summary>
/// JSON client of the vendor licence cloud. Every call returns a result and never throws: an
/// unreachable server, an error status or an unreadable answer all come back with Success false.
/// </summary>
public class LicenseApiService
{
    /// <summary>
    /// One client for the whole process, shared by every instance; a request running past 20
    /// seconds throws, and SendAsync catches it.
    /// </summary>
    private static readonly HttpClient Client = new HttpClient
    {
        BaseAddress = new Uri("https://vendor.example/api/"),
        Timeout = TimeSpan.FromSeconds(20)
    };

    /// <summary>
    /// Web defaults write camelCase names and read names case-insensitively, so a field such as
    /// success fills Success.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public Task<LicenseApiResult> BootstrapAsync(string installId, string machineId, string? licenseId, string? gymName, string? email)
    {
        return PostAsync("license/bootstrap", new { installId, machineId, licenseId, gymName, email });
    }

    public Task<LicenseApiResult> GetStatusAsync(string licenseId, string machineId)
    {
        return PostAsync("license/status", new { licenseId, machineId });
    }

    public Task<LicenseApiResult> GetPlansAsync()
    {
        return SendAsync(() => Client.GetAsync("license/plans"));
    }

    public Task<LicenseApiResult> CreateOrderAsync(string licenseId, string planId, string machineId)
    {
        return PostAsync("license/orders", new { licenseId, planId, machineId });
    }

    public Task<LicenseApiResult> GetOrderStatusAsync(string orderRef)
    {
        // The order reference is escaped so characters such as / or ? stay inside one path
        // segment.
        return SendAsync(() => Client.GetAsync("license/orders/" + Uri.EscapeDataString(orderRef)));
    }

    public Task<LicenseApiResult> TransferToThisDeviceAsync(string licenseId, string email, string machineId, string installId)
    {
        return PostAsync("license/transfer", new { licenseId, email, machineId, installId });
    }

    public async Task<(bool success, string message, LicenseInfo? updated)> CompleteProfileAsync(CompleteProfileRequest request)
    {
        var result = await PostAsync("license/profile", request);
        // Flattens the shared result into a tuple; updated is null when the server sent no
        // licence.
        return (result.Success, result.Message, result.License);
    }

    private Task<LicenseApiResult> PostAsync(string path, object body)
    {
        return SendAsync(() => Client.PostAsJsonAsync(path, body, JsonOptions));
    }

    private static async Task<LicenseApiResult> SendAsync(Func<Task<HttpResponseMessage>> send)
    {
        try
        {
            // The delegate is called inside the try block, so connection failures and timeouts
            // reach the outer catch.
            using var response = await send();
            var json = await response.Content.ReadAsStringAsync();
            LicenseApiResult? result = null;
            try
            {
                // An empty or malformed body throws JsonException and leaves result null; a body
                // of literal null also gives null, and both take the failure path.
                result = JsonSerializer.Deserialize<LicenseApiResult>(json, JsonOptions);
            }
            catch (JsonException)
            {
            }

            if (!response.IsSuccessStatusCode || result == null)
            {
                // A message from the server wins; otherwise a 503 with reason Service Unavailable
                // gives "License server returned 503 Service Unavailable."
                var message = string.IsNullOrWhiteSpace(result?.Message)
                    ? $"License server returned {(int)response.StatusCode} {response.ReasonPhrase}."
                    : result.Message;
                return new LicenseApiResult { Success = false, Message = message };
            }

            // Returned untouched, so Success here comes from the body and can be false even on a
            // 2xx.
            return result;
        }
        catch (Exception ex)
        {
            // Network errors, the timeout and any other exception end here with their own message
            // appended.
            return new LicenseApiResult { Success = false, Message = "Could not reach license server: " + ex.Message };
        }
    }
}
