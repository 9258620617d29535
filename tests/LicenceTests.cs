/*
 * Checks licence loading against bad files, and the trial start kept in the current user's
 * registry. The first test writes one file for each way a licence can be refused. It expects the
 * add-in to fall back to freeware, with each refusal logged and shown in the About dialog. The
 * second test writes the trial start into both registry places and restores them in a finally
 * block. It checks that the earlier value wins and is written back where it is missing.
 */
using Microsoft.Win32;
using PropertyTools.UI;
using PropertyTools.Utilities;
using Xunit;

namespace PropertyTools.Tests
{
    public class LicenceTests
    {
        // Signed with no key the add-in trusts, or with a key the add-in trusts but a wrong signature.
        private const string Body = "\"license\":{\"license_id\":\"L-1\",\"customer\":\"C\",\"modules\":[\"Core\"]}";

        [Fact]
        public void LoadLicense_RefusesForgedFiles_AndTheAddInRunsAsFreeware()
        {
            using (var home = new TestHome())
            {
                string dir = Directory.CreateDirectory(Path.Combine(home.Path, "lic")).FullName;
                // The signature is 64 zero bytes, the length of an Ed25519 signature, so
                // verification runs and fails instead of throwing, as the log asserts check.
                string zeroSignature = Convert.ToBase64String(new byte[64]);
                File.WriteAllText(Path.Combine(dir, "forged.lic"),
                    "{" + Body + ",\"signer\":{\"key_id\":\"sales11-2026-01\",\"signer_id\":\"Sales11\"},\"signature\":\"" + zeroSignature + "\"}");
                File.WriteAllText(Path.Combine(dir, "unknown.lic"),
                    "{" + Body + ",\"signer\":{\"key_id\":\"other-key\",\"signer_id\":\"Other\"},\"signature\":\"" + zeroSignature + "\"}");
                // One byte over 256 KiB of spaces, which the test expects to be logged as
                // unreadable rather than parsed.
                File.WriteAllText(Path.Combine(dir, "huge.lic"), new string(' ', 256 * 1024 + 1));

                var licence = LicenseHelper.LoadLicense(home.Path, dir);

                Assert.Equal(LicenseState.Invalid, licence.State);
                // With no file accepted the licence is Invalid, which maps to Freeware, and
                // freeware leaves hover and thickness off.
                Assert.Equal(AddonWorkingState.Freeware, LicenseHelper.DetermineWorkingState(licence));
                Assert.False(LicenseHelper.AllowsHoverAndThickness);
                string log = File.ReadAllText(PropertyToolsLog.LogFilePath);
                Assert.Contains("Ed25519 signature verification failed", log);
                Assert.DoesNotContain("Ed25519 verification threw", log);
                Assert.Contains("Unknown signing key_id", log);
                Assert.Contains("License file could not be read: " + Path.Combine(dir, "huge.lic"), log);
                using (var about = AboutDialog.Create(home.Path, dir))
                    Assert.Equal("Working state: Freeware", about.WorkingStateLabel.Text);
            }
        }

        [Fact]
        public void TrialStartDate_IsKeptInBothPlaces_AndTheEarlierWins()
        {
            // Mono reads HOME once at start, so this touches the runner's registry and puts it back.
            var places = new[] { ("Software\\Autodesk\\InventorConfig\\PropertyExtensions", "TrialStartDate"), ("Software\\InvProp\\Extensions", "Start") };
            var saved = places.Select(p => Registry.CurrentUser.OpenSubKey(p.Item1)?.GetValue(p.Item2)).ToArray();
            try
            {
                Write(places[0], "2026-03-10");
                Write(places[1], "2026-03-03");
                // The second place holds the earlier value, so it wins over the first.
                Assert.Equal(new DateTime(2026, 3, 3), LicenseHelper.GetOrCreateTrialStartDate());

                Write(places[1], null);
                // The first call has already written the earlier value into the first place too.
                // So with the second place cleared, the same value comes back and is restored
                // there.
                Assert.Equal(new DateTime(2026, 3, 3), LicenseHelper.GetOrCreateTrialStartDate());
                Assert.All(places, p => Assert.Equal("2026-03-03", Registry.CurrentUser.OpenSubKey(p.Item1).GetValue(p.Item2)));
            }
            finally
            {
                // Restores each value read before the test. A saved null deletes the value and
                // leaves the key.
                for (int i = 0; i < places.Length; i++) Write(places[i], (string)saved[i]);
            }
        }

        /// <summary>
        /// Writes one registry value, or deletes it for null, creating the key when it is missing.
        /// The false argument keeps DeleteValue from throwing when the value is absent.
        /// </summary>
        private static void Write((string Path, string Name) place, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(place.Path))
            {
                if (value == null) key.DeleteValue(place.Name, false);
                else key.SetValue(place.Name, value);
            }
        }
    }
}
