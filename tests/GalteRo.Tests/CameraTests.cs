/*
 * Runs search, login-checked HTTP and online update through the shared NetworkManager, DataManager
 * and UpdateManager singletons against three stub cameras started once in this process. xUnit
 * builds a new instance for each test, so the constructor selects the loopback interface before
 * every test, and the inherited Dispose puts the saved interface setting back afterwards. The
 * update tests subscribe to UpdateManager's status event, push an update for the NT9852 stub and
 * poll until it ends, then check that no update is left running for the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CameraStub;
using GalteRo;
using Xunit;

namespace GalteRo.Tests
{
    /// <summary>
    /// Search, HTTP and online update against the camera stand-in, started in this process, with
    /// the loopback interface selected so that nothing is sent off this machine.
    /// </summary>
    public class CameraTests : SettingsGuard
    {
        /// <summary>
        /// Lazy starts the cameras on first use only and keeps them for the rest of the process, so
        /// every test instance shares the same three stubs; the SD folder is the "sd" folder beside
        /// the test binaries.
        /// </summary>
        private static readonly Lazy<List<Camera>> cameras = new Lazy<List<Camera>>(() =>
            Camera.startAll(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sd")));

        private const string NT9852_URL = "http://127.0.0.4:18080";

        public CameraTests()
        {
            // Reading Value here is what starts the cameras on the first test.
            Assert.Equal(3, cameras.Value.Count);
            // First throws if no interface has a loopback address, which fails the test before any
            // search is sent.
            Dictionary<string, object> loopback = NetworkManager.Instance.getNetworkInterfaces()
                .First(netInt => IPAddress.IsLoopback((IPAddress)netInt[Constants.NET_INT_PARAM_IP]));
            NetworkManager.Instance.setSelectedInterface((string)loopback[Constants.NET_INT_PARAM_NAME]);
            // Checks that the selection took, so the search and HTTP calls stay on this machine.
            Assert.True(IPAddress.IsLoopback(NetworkManager.Instance.getSelectedIntIP()));
        }

        [Fact]
        public void SearchListsTheThreeCamerasOnce()
        {
            // A second search must still give three entries, so searching again does not add the
            // cameras twice.
            for (int search = 0; search < 2; search++)
            {
                NetworkManager.Instance.searchCameras();

                Assert.Equal(3, DataManager.Instance.getNumberOfCams());
                // Entries come back ordered by address; the stored address is compared through
                // ToString.
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" },
                    Enumerable.Range(0, 3).Select(i => DataManager.Instance.getCamObjectForKey("cam_ipaddr", i).ToString()));
                Assert.Equal(new[] { "Hall", "Garden", "Garage" },
                    Enumerable.Range(0, 3).Select(i => DataManager.Instance.getCamObjectForKey("cam_name", i)));
                Assert.Equal(new[] { "00:50:C2:A1:B2:C3", "00:50:C2:A1:B2:C4", "00:50:C2:A1:B2:C5" },
                    Enumerable.Range(0, 3).Select(i => DataManager.Instance.getCamObjectForKey("cam_macaddr", i)));
                Assert.Equal(new object[] { true, false, true },
                    Enumerable.Range(0, 3).Select(i => DataManager.Instance.getCamObjectForKey("cam_dhcp", i)));
                Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("18080", DataManager.Instance.getCamObjectForKey("cam_port", i)));
                Assert.Equal(Constants.ECameraChipset.Winbond, DataManager.Instance.getCamObjectForKey("cam_chipset", 0));
                Assert.Equal(Constants.ECameraChipset.HiSilicon, DataManager.Instance.getCamObjectForKey("cam_chipset", 1));
                Assert.Equal(Constants.ECameraChipset.NT9852, DataManager.Instance.getCamObjectForKey("cam_chipset", 2));
                Assert.Equal("NTC0001-P2P", DataManager.Instance.getCamObjectForKey("p2p_id", 2));
                Assert.Equal(NT9852_URL, DataManager.Instance.getDefaultCameraURL(2));
            }
        }

        [Fact]
        public void HttpRequestNeedsTheRightLogin()
        {
            string url = NT9852_URL + Constants.NT9852_SERVINFO;

            // Both a wrong password and no credentials are expected to give null rather than
            // throw.
            Assert.Null(NetworkManager.Instance.syncHttpRequest(url, Camera.ADMIN_USER, "wrong", 5000));
            Assert.Null(NetworkManager.Instance.syncHttpRequest(url, null, null, 5000));

            WebResponse response = NetworkManager.Instance.syncHttpRequest(url, Camera.ADMIN_USER, Camera.ADMIN_PASSWORD, 5000);
            Assert.Contains("Garage", NetworkManager.Instance.readResponseStream(response.GetResponseStream()));
        }

        /// <summary>
        /// Pushes an update for the NT9852 camera and collects its statuses until a final one.
        /// </summary>
        private static List<Constants.EUpdateStatus> runUpdate(string user, string password, Action whileRunning)
        {
            List<Constants.EUpdateStatus> statuses = new List<Constants.EUpdateStatus>();
            // Statuses arrive while the test thread is polling, so the list is only touched under
            // its lock.
            UpdateManager.UpdateManagerHandler handler = (sender, e) =>
            {
                lock (statuses)
                {
                    statuses.Add(e.Status);
                }
            };
            Dictionary<string, string> param = new Dictionary<string, string> {
                { "cam_id", "NTC0001" }, { "update_base_url", NT9852_URL }, { "cam_user", user }, { "cam_pwd", password }, { "cam_chipset", "NT9852" } };

            // Subscribing before the push keeps the first status from being missed.
            UpdateManager.Instance.OnStatusChanged += handler;
            try
            {
                UpdateManager.Instance.pushUpdate(param);
                whileRunning();
                // Polls every 100 ms for at most 60 s; on timeout the loop just ends and the
                // assert below fails.
                Stopwatch watch = Stopwatch.StartNew();
                while (UpdateManager.Instance.hasActiveUpdate("NTC0001") && watch.Elapsed.TotalSeconds < 60)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Unsubscribing in finally matters because UpdateManager is shared, and a left
                // handler would keep adding to this test's list during later updates.
                UpdateManager.Instance.OnStatusChanged -= handler;
            }

            // Both checks make sure no update is still running into the next test.
            Assert.False(UpdateManager.Instance.hasActiveUpdate("NTC0001"));
            Assert.False(UpdateManager.Instance.hasUncompleteUpdates());
            return statuses;
        }

        [Fact]
        public void AdministratorUpdateReachesSuccessOnce()
        {
            List<Constants.EUpdateStatus> statuses = runUpdate(Camera.ADMIN_USER, Camera.ADMIN_PASSWORD, () =>
            {
                Assert.True(UpdateManager.Instance.hasActiveUpdate("NTC0001"));
                Assert.True(UpdateManager.Instance.hasUncompleteUpdates());
                // a second push for the same camera while the first runs starts nothing
                UpdateManager.Instance.pushUpdate(new Dictionary<string, string> {
                    { "cam_id", "NTC0001" }, { "update_base_url", NT9852_URL }, { "cam_user", Camera.ADMIN_USER }, { "cam_pwd", Camera.ADMIN_PASSWORD }, { "cam_chipset", "NT9852" } });
            });

            // Exactly one of each status in this order also shows that the second push added no
            // run of its own.
            Assert.Equal(new List<Constants.EUpdateStatus> { Constants.EUpdateStatus.Downloading, Constants.EUpdateStatus.Preparing,
                Constants.EUpdateStatus.Installing, Constants.EUpdateStatus.Success }, statuses);
        }

        [Fact]
        public void GuestUpdateEndsForbidden()
        {
            List<Constants.EUpdateStatus> statuses = runUpdate(Camera.GUEST_USER, Camera.GUEST_PASSWORD, () => { });

            // A guest login gets only Forbidden, with no download started.
            Assert.Equal(new List<Constants.EUpdateStatus> { Constants.EUpdateStatus.Forbidden }, statuses);
        }
    }
}
