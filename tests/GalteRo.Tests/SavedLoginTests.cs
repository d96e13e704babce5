/*
 * Saves a login for a camera built from a parsed HiSilicon reply, reads it back, checks that the
 * password does not appear in plain text in the stored setting, then removes both values;
 * SettingsGuard restores the settings afterwards.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using GalteRo;
using Xunit;

namespace GalteRo.Tests
{
    public class SavedLoginTests : SettingsGuard
    {
        [Fact]
        public void SavedLoginRoundTrip()
        {
            // Clearing first makes the Porch camera index 0.
            DataManager.Instance.clearCamList();
            DataManager.Instance.parseHiSiliconSearchData(new Dictionary<string, object> {
                { "output_bytes", Encoding.UTF8.GetBytes("MAC=00:11:22:33:44:66\r\nDevice-Name=Porch\r\nHttp-Port=80\r\nDhcp=0\r\n") },
                { "output_ip", IPAddress.Parse("10.1.2.40") }, { "output_chipset", Constants.ECameraChipset.HiSilicon } });

            DataManager.Instance.saveDefaultUsername(0, "admin");
            // The colon must survive the round trip.
            DataManager.Instance.saveDefaultPassword(0, "s3cret:pass");

            Assert.Equal("admin", DataManager.Instance.getDefaultUsername(0));
            Assert.Equal("s3cret:pass", DataManager.Instance.getDefaultPassword(0));
            Assert.DoesNotContain("s3cret", GalteRo.Properties.Settings.Default.Passwords);

            // Remove returns the value it removed; afterwards both getters give null.
            Assert.Equal("admin", DataManager.Instance.removeDefaultUsername(0));
            Assert.Equal("s3cret:pass", DataManager.Instance.removeDefaultPassword(0));
            Assert.Null(DataManager.Instance.getDefaultUsername(0));
            Assert.Null(DataManager.Instance.getDefaultPassword(0));
        }
    }
}
