// Camera stand-in for GalteRo. A camera is a device and is not rebuilt here: this plays three
// cameras on loopback addresses, each with an HTTP server on its own address, and answers the
// UDP search on both discovery ports. It serves the SD card from a local folder, checks HTTP Basic
// logins against an administrator and a guest account, and walks the NT9852 online update
// through its states.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalteRo;

namespace CameraStub
{
    public class Camera
    {
        public const int HTTP_PORT = 18080;
        public const string ADMIN_USER = "admin";
        public const string ADMIN_PASSWORD = "melvara";
        public const string GUEST_USER = "guest";
        public const string GUEST_PASSWORD = "guest";

        private static readonly string[] updateStates = { "preparing", "installing", "success" };

        public IPAddress Address { get; private set; }
        public Constants.ECameraChipset Chipset { get; private set; }
        public string Name { get; private set; }
        public string MAC { get; private set; }
        public string DeviceID { get; private set; }
        public bool Dhcp { get; private set; }

        private string sdFolder;
        /// <summary>
        /// -1 until a remote update is accepted, then the index of the next state in updateStates.
        /// </summary>
        private int updateStep = -1;
        private HttpListener listener;

        public Camera(string address, Constants.ECameraChipset chipset, string name, string mac, string deviceID, bool dhcp, string sdFolder)
        {
            Address = IPAddress.Parse(address);
            Chipset = chipset;
            Name = name;
            MAC = mac;
            DeviceID = deviceID;
            Dhcp = dhcp;
            this.sdFolder = Path.GetFullPath(sdFolder);
        }

        /// <summary>
        /// Starts the Winbond, HiSilicon and NT9852 cameras at 127.0.0.2 to 127.0.0.4 and the
        /// search answers on both discovery ports.
        /// </summary>
        public static List<Camera> startAll(string sdFolder)
        {
            List<Camera> cameras = new List<Camera>();
            cameras.Add(new Camera("127.0.0.2", Constants.ECameraChipset.Winbond, "Hall", "0050C2A1B2C3", null, true, sdFolder));
            cameras.Add(new Camera("127.0.0.3", Constants.ECameraChipset.HiSilicon, "Garden", "00:50:C2:A1:B2:C4", "HSC0001", false, sdFolder));
            cameras.Add(new Camera("127.0.0.4", Constants.ECameraChipset.NT9852, "Garage", "00:50:C2:A1:B2:C5", "NTC0001", true, sdFolder));

            foreach (Camera camera in cameras)
            {
                camera.startHttp();
            }
            startDiscovery(Constants.WINBOND_DISC_PORT, cameras.FindAll(c => c.Chipset == Constants.ECameraChipset.Winbond));
            startDiscovery(Constants.HISILICON_BC_DISC_PORT, cameras.FindAll(c => c.Chipset != Constants.ECameraChipset.Winbond));

            return cameras;
        }

        #region Search
        /// <summary>
        /// Answers every datagram on the port with each camera's reply, sent from that camera's
        /// own address to the sender.
        /// </summary>
        private static void startDiscovery(int port, List<Camera> cameras)
        {
            UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            startThread(() =>
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    server.Receive(ref sender);
                    foreach (Camera camera in cameras)
                    {
                        using (UdpClient client = new UdpClient(new IPEndPoint(camera.Address, 0)))
                        {
                            byte[] reply = camera.searchReply();
                            client.Send(reply, reply.Length, sender);
                        }
                    }
                }
            });
        }

        private static void startThread(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        private byte[] searchReply()
        {
            if (Chipset == Constants.ECameraChipset.Winbond)
            {
                // Binary record: MAC text at 23, zero-padded name at 36 to 55, subnet at 61,
                // gateway 65, DNS 69, firmware 77, web UI 81, HTTP port big-endian at 85, DHCP 87.
                byte[] record = new byte[88];
                Encoding.ASCII.GetBytes(MAC).CopyTo(record, 23);
                Encoding.UTF8.GetBytes(Name).CopyTo(record, 36);
                new byte[] { 255, 0, 0, 0 }.CopyTo(record, 61);
                IPAddress.Loopback.GetAddressBytes().CopyTo(record, 65);
                IPAddress.Loopback.GetAddressBytes().CopyTo(record, 69);
                new byte[] { 2, 1, 0, 7 }.CopyTo(record, 77);
                new byte[] { 1, 0, 0, 3 }.CopyTo(record, 81);
                record[85] = (byte)(HTTP_PORT >> 8);
                record[86] = (byte)(HTTP_PORT & 0xFF);
                record[87] = (byte)(Dhcp ? 1 : 0);
                return record;
            }

            StringBuilder reply = new StringBuilder();
            reply.AppendFormat("MAC={0}\r\n", MAC);
            reply.AppendFormat("Device-ID={0}\r\n", DeviceID);
            reply.AppendFormat("Device-Model={0}\r\n", Chipset);
            reply.AppendFormat("Device-Name={0}\r\n", Name);
            reply.Append("MASK=255.0.0.0\r\nGateway=127.0.0.1\r\n");
            reply.Append("Software-Version=4.2.1.9\r\nWeb-Version=4.1.0.2\r\n");
            reply.AppendFormat("Http-Port={0}\r\nDhcp={1}\r\nFdns=127.0.0.1\r\n", HTTP_PORT, Dhcp ? 1 : 0);
            if (Chipset == Constants.ECameraChipset.NT9852)
            {
                reply.AppendFormat("P2P-ID={0}-P2P\r\n", DeviceID);
            }
            return Encoding.UTF8.GetBytes(reply.ToString());
        }
        #endregion

        #region HTTP
        private void startHttp()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", Address, HTTP_PORT));
            listener.Start();
            startThread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(state => serve(context));
                }
            });
        }

        /// <summary>
        /// The logged-in user from the Basic Authorization header, or null when it is missing or
        /// does not match an account.
        /// </summary>
        private string authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
            {
                return null;
            }

            string[] login = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            if (login.Length == 2 && ((login[0] == ADMIN_USER && login[1] == ADMIN_PASSWORD) || (login[0] == GUEST_USER && login[1] == GUEST_PASSWORD)))
            {
                return login[0];
            }
            return null;
        }

        private void serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string user = authenticate(context.Request);
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                string pathAndQuery = context.Request.Url.PathAndQuery;

                if (user == null)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    response.Close();
                }
                else if (pathAndQuery == checkURL())
                {
                    sendText(response, string.Format("var name=\"{0}\";\r\nvar model=\"{1}\";\r\n", Name, Chipset));
                }
                else if (Chipset == Constants.ECameraChipset.NT9852 && pathAndQuery == "/param.cgi?cmd=getupdateinfo")
                {
                    sendText(response, string.Format("var state=\"{0}\";\r\n", nextUpdateState()));
                }
                else if (Chipset == Constants.ECameraChipset.NT9852 && pathAndQuery == "/param.cgi?cmd=doupdate&-type=remote")
                {
                    sendText(response, startUpdate(user));
                }
                else if (Chipset != Constants.ECameraChipset.Winbond && path.StartsWith(Constants.HISILICON_SD_PATH))
                {
                    serveSD(response, path);
                }
                else
                {
                    response.StatusCode = 404;
                    response.Close();
                }
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private string checkURL()
        {
            switch (Chipset)
            {
                case Constants.ECameraChipset.HiSilicon: return Constants.HISILICON_SERVINFO;
                case Constants.ECameraChipset.NT9852: return Constants.NT9852_SERVINFO;
                default: return Constants.WINBOND_GET_MISC;
            }
        }

        private static void sendText(HttpListenerResponse response, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
        #endregion

        #region Online update
        /// <summary>
        /// The administrator's request is accepted (200); the guest lacks the right (219).
        /// </summary>
        private string startUpdate(string user)
        {
            if (user != ADMIN_USER)
            {
                return "[Error] 219 no permission\r\n";
            }

            lock (this)
            {
                updateStep = 0;
            }
            return "[Succeed] 200 remote update started\r\n";
        }

        /// <summary>
        /// not_started until an update is accepted, then one state further on each request; after
        /// success the camera is idle again.
        /// </summary>
        private string nextUpdateState()
        {
            lock (this)
            {
                if (updateStep < 0)
                {
                    return "not_started";
                }

                string state = updateStates[updateStep];
                updateStep = (updateStep + 1 < updateStates.Length) ? updateStep + 1 : -1;
                return state;
            }
        }
        #endregion

        #region SD card
        /// <summary>
        /// A folder gives its listing in the chipset's format, a file its bytes.
        /// </summary>
        private void serveSD(HttpListenerResponse response, string path)
        {
            string localPath = Path.Combine(sdFolder, path.Substring(Constants.HISILICON_SD_PATH.Length));
            if (path.EndsWith("/") && Directory.Exists(localPath))
            {
                sendText(response, listing(path, new DirectoryInfo(localPath)));
            }
            else if (File.Exists(localPath))
            {
                byte[] content = File.ReadAllBytes(localPath);
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
                response.Close();
            }
            else
            {
                response.StatusCode = 404;
                response.Close();
            }
        }

        /// <summary>
        /// HiSilicon rows hold full hrefs with the date and size each after &amp;nbsp;; NT9852 rows
        /// hold hrefs relative to the folder in cells of class n, m and s. Folders end in "/".
        /// </summary>
        private string listing(string path, DirectoryInfo folder)
        {
            bool hiSilicon = (Chipset == Constants.ECameraChipset.HiSilicon);
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><head><title>Index of {0}</title></head><body><table>\r\n", path);
            if (hiSilicon)
            {
                html.AppendFormat("<tr><td><a href=\"{0}..\">Parent Directory</a></td><td>&nbsp;-</td><td>&nbsp;-</td></tr>\r\n", path);
            }
            else
            {
                html.Append("<tr><td class=\"n\"><a href=\"../\">Parent Directory</a></td><td class=\"m\">&nbsp;</td><td class=\"s\">-</td></tr>\r\n");
            }

            foreach (FileSystemInfo entry in folder.GetFileSystemInfos())
            {
                bool isFolder = (entry is DirectoryInfo);
                string name = entry.Name + (isFolder ? "/" : "");
                string date = entry.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                string size = isFolder ? "-" : string.Format("{0}K", (((FileInfo)entry).Length + 1023) / 1024);
                if (hiSilicon)
                {
                    html.AppendFormat("<tr><td><a href=\"{0}{1}\">{1}</a></td><td>&nbsp;{2}</td><td>&nbsp;{3}</td></tr>\r\n", path, name, date, size);
                }
                else
                {
                    html.AppendFormat("<tr><td class=\"n\"><a href=\"{0}\">{0}</a></td><td class=\"m\">{1}</td><td class=\"s\">{2}</td></tr>\r\n", name, date, size);
                }
            }

            html.Append("</table></body></html>\r\n");
            return html.ToString();
        }
        #endregion
    }
}
