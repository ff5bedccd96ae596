using GymManagement.App.Models;
using GymManagement.App.Services;
using GymManagement.Core.Models;
using Xunit;

namespace GymManagement.Tests;

public class AppLogicTests
{
    [Theory]
    [InlineData(8, false)]
    [InlineData(7, true)]
    [InlineData(0, true)]
    [InlineData(-10, true)]
    public void Renewal_OpensInLastSevenDaysAndAfterExpiry(int daysLeft, bool canRenew)
    {
        var member = new Member { ExpiryDate = DateTime.Today.AddDays(daysLeft) };

        Assert.Equal(canRenew, MemberRenewalPolicy.CanRenew(member));
    }

    [Fact]
    public void RenewedExpiry_CountsFromExpiryWhileCurrent_ElseFromToday()
    {
        var today = new DateTime(2025, 3, 10);
        var current = new Member { ExpiryDate = new DateTime(2025, 3, 14) };
        var lapsed = new Member { ExpiryDate = new DateTime(2025, 2, 1) };

        Assert.Equal(new DateTime(2025, 4, 13), MemberRenewalPolicy.CalculateRenewedExpiry(current, 30, today));
        Assert.Equal(new DateTime(2025, 4, 9), MemberRenewalPolicy.CalculateRenewedExpiry(lapsed, 30, today));
    }

    private DateTime _now = new DateTime(2025, 1, 1, 9, 0, 0, DateTimeKind.Utc);

    private SecurityPinService NewPinService(bool clearSettings = true)
    {
        var path = Path.Combine(AppPaths.BaseFolder, "security-pin.settings.json");
        if (clearSettings && File.Exists(path))
            File.Delete(path);
        return new SecurityPinService(() => _now);
    }

    [Fact]
    public void Pin_SetEnableLockUnlockAndTimeout()
    {
        var pin = NewPinService();
        Assert.Equal("PIN Lock: Disabled", pin.BuildUnlockIndicatorText());
        Assert.False(pin.UpdateConfiguration(true, 10).Success);
        Assert.False(pin.IsFeatureEnabled);

        Assert.True(pin.SetOrChangePin("4821").Success);
        Assert.True(pin.UpdateConfiguration(true, 10).Success);
        Assert.True(pin.IsProtectionEnabled);
        Assert.DoesNotContain("4821", File.ReadAllText(Path.Combine(AppPaths.BaseFolder, "security-pin.settings.json")));

        pin.LockNow();
        Assert.False(pin.IsUnlocked);
        Assert.Equal("PIN Lock: Locked", pin.BuildUnlockIndicatorText());

        // The PIN dialog closes itself on success; an event here would reach the closed window.
        var raised = false;
        pin.StateChanged += () => raised = true;
        Assert.True(pin.TryUnlock("4821").Success);
        Assert.False(raised);
        _now = _now.AddMinutes(9);
        Assert.True(pin.IsUnlocked);
        _now = _now.AddMinutes(1);
        Assert.False(pin.IsUnlocked);
    }

    [Fact]
    public void Pin_WrongEntriesBlockThenExhaust_UntilResetWithOwnerPhone()
    {
        var pin = NewPinService();
        pin.SetOrChangePin("4821");
        pin.UpdateConfiguration(true, 5);
        pin.LockNow();

        Assert.False(pin.TryUnlock("0000").Success);
        Assert.False(pin.TryUnlock("0000").Success);
        Assert.Equal(3, pin.RemainingAttempts);
        Assert.Equal(0, pin.RemainingBlockSeconds);

        Assert.False(pin.TryUnlock("0000").Success);
        Assert.True(pin.RemainingBlockSeconds > 0);
        Assert.False(pin.TryUnlock("4821").Success);
        Assert.False(pin.IsUnlocked);

        _now = _now.AddMinutes(1);
        pin.TryUnlock("0000");
        _now = _now.AddMinutes(1);
        pin.TryUnlock("0000");
        Assert.Equal(0, pin.RemainingAttempts);
        _now = _now.AddMinutes(1);
        Assert.False(pin.TryUnlock("4821").Success);

        // A restart keeps the count.
        pin = NewPinService(clearSettings: false);
        Assert.Equal(0, pin.RemainingAttempts);

        Assert.False(pin.ResetPinWithOwnerPhone("9876500000", "9876543210", "1357").Success);
        Assert.Equal(0, pin.RemainingAttempts);

        Assert.True(pin.ResetPinWithOwnerPhone("+91 98765-43210", "9876543210", "1357").Success);
        Assert.Equal(5, pin.RemainingAttempts);
        pin.LockNow();
        Assert.True(pin.TryUnlock("1357").Success);
        Assert.True(pin.IsUnlocked);
    }

    [Fact]
    public void Pin_WhileLocked_SettingsRefuse_ResetWithOwnerPhoneStillSetsPin()
    {
        var pin = NewPinService();
        pin.SetOrChangePin("4821");
        pin.UpdateConfiguration(true, 5);
        pin.LockNow();

        Assert.Contains("Reset PIN", pin.SetOrChangePin("1111").Message);
        Assert.False(pin.UpdateConfiguration(false, 5).Success);
        Assert.True(pin.IsProtectionEnabled);
        Assert.False(pin.IsUnlocked);

        Assert.True(pin.ResetPinWithOwnerPhone("9876543210", "9876543210", "1357").Success);
        pin.LockNow();
        Assert.True(pin.TryUnlock("1357").Success);
        Assert.True(pin.UpdateConfiguration(false, 5).Success);
    }

    [Fact]
    public void Restore_RefusesWithBackupMessageWhileBackupsAreDisabled()
    {
        var backups = new BackupService();
        var restore = new RestoreService(backups);

        var queued = restore.QueueRestore(AppPaths.DatabasePath);
        var applied = restore.ApplyPendingRestoreIfAny();

        Assert.False(queued.Success);
        Assert.Equal(backups.GetLastStatusMessage(), queued.Message);
        Assert.False(applied.Success);
        Assert.Equal(backups.GetLastStatusMessage(), applied.Message);
    }
}
