/*
 * Checks that a licence counts as active only once both HasLicense and LicenseValid are set. It
 * also checks that the expiry display text and its change notifications follow LicenseExpiryDate.
 */
using UserManagement;
using Xunit;

namespace FABAtool.Tests;

public class UserTests
{
    [Fact]
    public void LicenceIsActiveOnlyWithLicenceAndValidity_AndExpiryDisplayFollowsDate()
    {
        var user = new User();
        var changed = new List<string>();
        user.PropertyChanged += (_, e) => changed.Add(e.PropertyName!);

        user.userCheckResult.HasLicense = true;
        Assert.False(user.userCheckResult.IsLicenseActive);
        user.userCheckResult.LicenseValid = true;
        Assert.True(user.userCheckResult.IsLicenseActive);

        Assert.Equal("No Expiry Date Available", user.LicenseExpiryDisplay);
        user.LicenseExpiryDate = new DateTime(2026, 6, 30);
        // Setting the same date again must raise no further notifications, so only one pair of
        // names is recorded.
        user.LicenseExpiryDate = new DateTime(2026, 6, 30);
        Assert.Equal("2026-06-30", user.LicenseExpiryDisplay);
        Assert.Equal(new[] { "LicenseExpiryDate", "LicenseExpiryDisplay" }, changed);
    }
}
