namespace GymManagement.App.Models;

/// <summary>
/// One backup file as listed in Settings; DisplayDate is filled in after the list is sorted.
/// </summary>
public class BackupFileInfo
{
    public DateTime BackupDate { get; set; }
    public string DisplayDate { get; set; } = string.Empty;
    public DateTime LastModified { get; set; }
    public long SizeBytes { get; set; }
    public string Path { get; set; } = string.Empty;
    public bool IsImported { get; set; }
}
