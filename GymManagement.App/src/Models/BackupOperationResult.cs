/*
 * A success flag plus a display message; Ok and Fail build the two outcomes, so callers return one
 * value either way.
 */
namespace GymManagement.App.Models;

public class BackupOperationResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;

    public static BackupOperationResult Ok(string message) => new() { Success = true, Message = message };

    public static BackupOperationResult Fail(string message) => new() { Success = false, Message = message };
}
