/*
 * Covers the device checks in LicenseManager.IsTrusted and the trial, paid and expiry rules in
 * LicenseAccessPolicy. ThisDevice builds an active license matching this install and machine, and
 * each test varies one field at a time. The parameterless policy calls read the license saved
 * through LicenseStorage, so each Save changes what the next check sees.
 */
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Services;
using Xunit;

namespace GymManagement.Tests;

public class LicensingTests
{
    private static LicenseInfo ThisDevice() => new()
    {
        LicenseId = "LIC-1",
        InstallId = InstallIdStorage.GetOrCreate(),
        MachineId = MachineIdGenerator.Generate(),
        Status = "ACTIVE"
    };

    [Fact]
    public void IsTrusted_RefusesMissingIdOtherInstallAndOtherMachine()
    {
        // GetOrCreate returns the same install id on each call, which the matching cases below
        // depend on.
        Assert.Equal(InstallIdStorage.GetOrCreate(), ThisDevice().InstallId);
        Assert.True(LicenseManager.IsTrusted(ThisDevice(), out _));

        var noId = ThisDevice();
        noId.LicenseId = " ";
        var otherInstall = ThisDevice();
        otherInstall.InstallId = Guid.NewGuid().ToString();
        var otherMachine = ThisDevice();
        otherMachine.MachineId = new string('A', 64);

        Assert.False(LicenseManager.IsTrusted(noId, out var noIdError));
        Assert.False(LicenseManager.IsTrusted(otherInstall, out var installError));
        Assert.False(LicenseManager.IsTrusted(otherMachine, out var machineError));
        // A blank license id, another install and another machine each fail with a non-empty
        // message, and the three messages all differ.
        Assert.Equal(3, new[] { noIdError, installError, machineError }.Distinct().Count(e => e.Length > 0));

        // Start-up handles a reported mismatch itself.
        otherMachine.Status = "MACHINE_MISMATCH";
        Assert.True(LicenseManager.IsTrusted(otherMachine, out _));
    }

    [Fact]
    public void Access_TrialPaidAndExpired()
    {
        var trial = ThisDevice();
        // An empty plan type with the trial end still ahead counts as an active trial. It is not
        // restricted, but it still gives no WhatsApp access.
        trial.PlanType = "";
        trial.TrialEndUtc = DateTime.UtcNow.AddDays(5);
        LicenseStorage.Save(trial);
        Assert.True(LicenseAccessPolicy.IsTrialActive());
        Assert.False(LicenseAccessPolicy.IsRestricted(trial));
        Assert.False(LicenseAccessPolicy.CanAccessWhatsApp());
        Assert.Contains("trial", LicenseAccessPolicy.GetWhatsAppRestrictionMessage());

        var paid = ThisDevice();
        // A paid plan type with the paid end ahead grants WhatsApp even though the trial ended 20
        // days ago.
        paid.PlanType = "BASIC_1M";
        paid.TrialEndUtc = DateTime.UtcNow.AddDays(-20);
        paid.PaidEndUtc = DateTime.UtcNow.AddDays(10);
        LicenseStorage.Save(paid);
        Assert.False(LicenseAccessPolicy.IsTrialActive());
        Assert.True(LicenseAccessPolicy.CanAccessWhatsApp());

        // The paid end decides, even with the trial end still ahead.
        paid.TrialEndUtc = DateTime.UtcNow.AddDays(20);
        paid.PaidEndUtc = DateTime.UtcNow.AddDays(-1);
        LicenseStorage.Save(paid);
        Assert.True(LicenseAccessPolicy.IsRestricted(paid));
        Assert.False(LicenseAccessPolicy.CanAccessWhatsApp());
        Assert.Contains("expired", LicenseAccessPolicy.GetWhatsAppRestrictionMessage());

        var endedTrial = ThisDevice();
        endedTrial.PlanType = "TRIAL";
        endedTrial.TrialEndUtc = DateTime.UtcNow.AddMinutes(-1);
        Assert.False(LicenseAccessPolicy.IsTrialActive(endedTrial));
        Assert.True(LicenseAccessPolicy.IsRestricted(endedTrial));
        // A license with no fields set is restricted.
        Assert.True(LicenseAccessPolicy.IsRestricted(new LicenseInfo()));

        // With the license file gone, the policy reports that no license exists.
        File.Delete(AppPaths.LicensePath);
        Assert.False(LicenseAccessPolicy.CanAccessWhatsApp());
        Assert.Contains("No license", LicenseAccessPolicy.GetWhatsAppRestrictionMessage());
    }

    [Fact]
    public void AcknowledgedNotice_StaysAcknowledgedAcrossInstancesUntilUpdated()
    {
        // A unique id keeps this notice from matching state stored by any other test in the run.
        var notice = new CloudNotification { Id = "n-" + Guid.NewGuid(), UpdatedUtc = new DateTime(2025, 2, 1, 8, 30, 15, DateTimeKind.Utc) };
        Assert.False(new NotificationStateStore().IsAcknowledged(notice));

        new NotificationStateStore().MarkAcknowledged(notice);

        Assert.True(new NotificationStateStore().IsAcknowledged(notice));
        // Acknowledgment is tied to the update time as well as the id, so a later update makes the
        // notice unacknowledged again.
        notice.UpdatedUtc = notice.UpdatedUtc.AddHours(1);
        Assert.False(new NotificationStateStore().IsAcknowledged(notice));
    }
}
