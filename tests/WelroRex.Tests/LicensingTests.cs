/*
 * Runs the trial licence cycle on an empty data folder. The first LoadOrActivateTrial writes a
 * trial licence bound to this machine, and the next call loads and verifies the same licence. An
 * edited licence file, or an edited licence passed to InstallLicense, fails the signature check.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using WelroRex.Licensing;
using Xunit;

namespace WelroRex.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void FreshMachineGetsALocalTrialThatTheNextStartVerifies()
        {
            var dataHome = Path.Combine(Path.GetTempPath(), "welrorex-lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataHome);
            // The licence file is expected under XDG_DATA_HOME, so a fresh temporary folder makes
            // this a first start.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            var licenseFile = Path.Combine(dataHome, "WelroRex", "license.lic");

            Assert.True(LicenseManager.LoadOrActivateTrial());
            Assert.True(LicenseManager.IsTrial);
            Assert.True(File.Exists(licenseFile));
            var trial = JObject.Parse(File.ReadAllText(licenseFile));
            Assert.Equal("Trial", (string)trial["LicenseType"]);
            Assert.Equal(HardwareFingerprint.GetMachineId(), (string)trial["MachineId"]);
            // The expiry is today's UTC date plus 30 days, written as yyyy-MM-dd.
            Assert.Equal(DateTime.UtcNow.Date.AddDays(30).ToString("yyyy-MM-dd"), (string)trial["ExpiryDate"]);
            Assert.Equal(30, LicenseManager.GetTrialDaysRemaining());

            Assert.True(LicenseManager.LoadOrActivateTrial());
            Assert.Equal((string)trial["LicenseId"], LicenseManager.Current.LicenseId);

            // Moving the expiry five years out without signing again must be rejected as
            // InvalidSignature and drop the trial state.
            trial["ExpiryDate"] = DateTime.UtcNow.Date.AddYears(5).ToString("yyyy-MM-dd");
            File.WriteAllText(licenseFile, trial.ToString());
            Assert.False(LicenseManager.LoadOrActivateTrial());
            Assert.Equal(LicenseStatus.InvalidSignature, LicenseManager.Status);
            Assert.False(LicenseManager.IsTrial);

            // Turning the same text into a perpetual licence with no expiry must be rejected by
            // InstallLicense as well.
            trial["LicenseType"] = "Perpetual";
            trial["ExpiryDate"] = null;
            Assert.False(LicenseManager.InstallLicense(trial.ToString(), out var status, out _));
            Assert.Equal(LicenseStatus.InvalidSignature, status);
        }
    }
}
