/*
 * Builds raw search replies by hand, a fixed 88-byte Winbond record and HiSilicon key=value lines,
 * and feeds them to DataManager's two parsers, then checks the resulting camera fields. The
 * constructor empties the shared camera list, so each test starts with no cameras. The assembly
 * attribute here turns off parallel test runs for the whole test project, which keeps the shared
 * singletons and settings from being used by two tests at once.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using GalteRo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalteRo.Tests
{
    /// <summary>
    /// DataManager's parsers for the two kinds of search reply.
    /// </summary>
    public class SearchParsingTests
    {
        public SearchParsingTests()
        {
            DataManager.Instance.clearCamList();
        }

        /// <summary>
        /// Field offsets: MAC text at 23, name at 36, mask, gateway and DNS as four bytes at 61, 65
        /// and 69, firmware and web UI versions at 77 and 81, port big-endian at 85 and 86, DHCP
        /// flag at 87; unused bytes stay zero, so a short name ends in zero padding.
        /// </summary>
        private static byte[] winbondRecord(string mac, string name, int port, bool dhcp)
        {
            byte[] record = new byte[88];
            // The MAC is written as twelve hex digits; the parser is expected to add the colons.
            Encoding.ASCII.GetBytes(mac).CopyTo(record, 23);
            Encoding.ASCII.GetBytes(name).CopyTo(record, 36);
            new byte[] { 255, 255, 255, 0 }.CopyTo(record, 61);
            new byte[] { 10, 1, 2, 254 }.CopyTo(record, 65);
            new byte[] { 10, 1, 2, 253 }.CopyTo(record, 69);
            new byte[] { 2, 1, 0, 7 }.CopyTo(record, 77);
            new byte[] { 1, 0, 0, 3 }.CopyTo(record, 81);
            // High byte first: port 81 gives 0 and 81, and port 8080 would give 31 and 144.
            record[85] = (byte)(port >> 8);
            record[86] = (byte)port;
            record[87] = (byte)(dhcp ? 1 : 0);
            return record;
        }

        private static void parseWinbond(byte[] record, string ip)
        {
            DataManager.Instance.parseWinbondSearchData(new Dictionary<string, object> {
                { "output_bytes", record }, { "output_ip", IPAddress.Parse(ip) }, { "output_chipset", Constants.ECameraChipset.Winbond } });
        }

        private static void parseHiSilicon(string reply, string ip)
        {
            DataManager.Instance.parseHiSiliconSearchData(new Dictionary<string, object> {
                { "output_bytes", Encoding.UTF8.GetBytes(reply) }, { "output_ip", IPAddress.Parse(ip) }, { "output_chipset", Constants.ECameraChipset.HiSilicon } });
        }

        private const string HISILICON_REPLY = "MAC=00:11:22:33:44:55\r\nDevice-ID=ABC123\r\nDevice-Model=IN-5905\r\nDevice-Name=Front Door\r\nMASK=255.255.255.0\r\nGateway=10.1.2.254\r\nSoftware-Version=4.1.2.3\r\nWeb-Version=1.2.3\r\nHttp-Port=8080\r\nDhcp=1\r\nFdns=10.1.2.253\r\n";

        [Fact]
        public void RepliesBecomeCamerasSortedByIP()
        {
            parseHiSilicon(HISILICON_REPLY, "10.1.2.30");
            parseWinbond(winbondRecord("A1B2C3D4E5F6", "Yard", 81, false), "10.1.2.9");

            Assert.Equal(2, DataManager.Instance.getNumberOfCams());
            // The address is kept as an IPAddress, and the port below as a string.
            Assert.Equal(IPAddress.Parse("10.1.2.9"), DataManager.Instance.getCamObjectForKey("cam_ipaddr", 0));
            Assert.Equal("A1:B2:C3:D4:E5:F6", DataManager.Instance.getCamObjectForKey("cam_macaddr", 0));
            Assert.Equal("Yard", DataManager.Instance.getCamObjectForKey("cam_name", 0));
            Assert.Equal("81", DataManager.Instance.getCamObjectForKey("cam_port", 0));
            Assert.Equal(false, DataManager.Instance.getCamObjectForKey("cam_dhcp", 0));
            Assert.Equal("255.255.255.0", DataManager.Instance.getCamObjectForKey("cam_subnet", 0));
            Assert.Equal("10.1.2.254", DataManager.Instance.getCamObjectForKey("cam_gateway", 0));
            Assert.Equal("10.1.2.253", DataManager.Instance.getCamObjectForKey("cam_dnssvr", 0));
            // Version bytes 2, 1, 0, 7 are joined with dots.
            Assert.Equal("2.1.0.7", DataManager.Instance.getCamObjectForKey("cam_firmware", 0));
            Assert.Equal("1.0.0.3", DataManager.Instance.getCamObjectForKey("cam_webui", 0));
            Assert.Equal(Constants.ECameraChipset.Winbond, DataManager.Instance.getCamObjectForKey("cam_chipset", 0));

            Assert.Equal("00:11:22:33:44:55", DataManager.Instance.getCamObjectForKey("cam_macaddr", 1));
            Assert.Equal("ABC123", DataManager.Instance.getCamObjectForKey("cam_id", 1));
            Assert.Equal("Front Door", DataManager.Instance.getCamObjectForKey("cam_name", 1));
            Assert.Equal("8080", DataManager.Instance.getCamObjectForKey("cam_port", 1));
            Assert.Equal(true, DataManager.Instance.getCamObjectForKey("cam_dhcp", 1));
            Assert.Equal("4.1.2.3", DataManager.Instance.getCamObjectForKey("cam_firmware", 1));
            Assert.Equal(Constants.ECameraChipset.HiSilicon, DataManager.Instance.getCamObjectForKey("cam_chipset", 1));
            // Without a P2P-ID line there is no p2p_id.
            Assert.Null(DataManager.Instance.getCamObjectForKey("p2p_id", 1));
        }

        [Fact]
        public void RepeatedMacIsAddedOnce()
        {
            parseHiSilicon(HISILICON_REPLY, "10.1.2.30");
            // The same MAC from a second address is not added again, for either parser.
            parseHiSilicon(HISILICON_REPLY, "10.1.2.31");
            parseWinbond(winbondRecord("A1B2C3D4E5F6", "Yard", 81, false), "10.1.2.9");
            parseWinbond(winbondRecord("A1B2C3D4E5F6", "Yard", 81, false), "10.1.2.10");

            Assert.Equal(2, DataManager.Instance.getNumberOfCams());
        }

        [Fact]
        public void WinbondEmptyNameGetsDefaultName()
        {
            // An all-zero name field gets the default name.
            parseWinbond(winbondRecord("A1B2C3D4E5F6", "", 80, true), "10.1.2.9");

            Assert.Equal("MELVARA VGA Series", DataManager.Instance.getCamObjectForKey("cam_name", 0));
        }

        [Fact]
        public void P2PIdMakesTheCameraNT9852()
        {
            // A P2P-ID line turns the camera into NT9852 even though the reply was handed over as
            // HiSilicon.
            parseHiSilicon(HISILICON_REPLY + "P2P-ID=XYZ-123456-ABCDE\r\n", "10.1.2.30");

            Assert.Equal(Constants.ECameraChipset.NT9852, DataManager.Instance.getCamObjectForKey("cam_chipset", 0));
            Assert.Equal("XYZ-123456-ABCDE", DataManager.Instance.getCamObjectForKey("p2p_id", 0));
        }

        [Fact]
        public void ReplyWithoutMacOrDhcpValueAddsNothing()
        {
            // A reply with no MAC key, or with an empty Dhcp value, is dropped.
            parseHiSilicon(HISILICON_REPLY.Replace("MAC=", "MAX="), "10.1.2.30");
            parseHiSilicon(HISILICON_REPLY.Replace("Dhcp=1", "Dhcp="), "10.1.2.31");

            Assert.Equal(0, DataManager.Instance.getNumberOfCams());
        }
    }
}
