using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using CustomExtensions;

namespace GalteRo
{
    /// <summary>
    /// Network side of the tool: HTTP requests to the cameras, the local interfaces and the camera
    /// search.
    /// </summary>
    public sealed class NetworkManager
    {
        private static volatile NetworkManager instance;
        private static object syncRoot = new Object();

        private NetworkManager()
        {
        }

        /// <summary>
        /// Double-checked locking, as in DataManager.
        /// </summary>
        public static NetworkManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new NetworkManager();
                    }
                }

                return instance;
            }
        }

        #region HTTP
        /// <summary>
        /// Sends a GET and returns the response. The credentials are sent when a user is given.
        /// Any failure, a rejected login (401) included, gives null.
        /// </summary>
        public WebResponse syncHttpRequest(string url, string user, string password, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = timeout;
                if (user != null)
                {
                    request.Credentials = new NetworkCredential(user, password);
                }

                return request.GetResponse();
            }
            catch (WebException ex)
            {
                // A refused request still holds a response; closing it frees the connection.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Reads the whole body as UTF-8 text and closes the stream; null on failure.
        /// </summary>
        public string readResponseStream(Stream stream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception) { }

            return null;
        }
        #endregion

        #region Interfaces
        /// <summary>
        /// One entry per IPv4 address of each interface that is not down. Mono reports the
        /// loopback's status as Unknown, so only Down is left out.
        /// </summary>
        private List<Tuple<NetworkInterface, UnicastIPAddressInformation>> getIPv4Addresses()
        {
            List<Tuple<NetworkInterface, UnicastIPAddressInformation>> addresses = new List<Tuple<NetworkInterface, UnicastIPAddressInformation>>();
            try
            {
                foreach (NetworkInterface netInt in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netInt.OperationalStatus == OperationalStatus.Down)
                    {
                        continue;
                    }

                    foreach (UnicastIPAddressInformation address in netInt.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            addresses.Add(Tuple.Create(netInt, address));
                        }
                    }
                }
            }
            catch (Exception) { }

            return addresses;
        }

        /// <summary>
        /// Lists the interfaces with their name, description and IPv4 address.
        /// </summary>
        public List<Dictionary<string, object>> getNetworkInterfaces()
        {
            List<Dictionary<string, object>> interfaces = new List<Dictionary<string, object>>();
            foreach (Tuple<NetworkInterface, UnicastIPAddressInformation> address in getIPv4Addresses())
            {
                Dictionary<string, object> intDict = new Dictionary<string, object>();
                intDict.Add(Constants.NET_INT_PARAM_NAME, address.Item1.Name);
                intDict.Add(Constants.NET_INT_PARAM_DESC, address.Item1.Description);
                intDict.Add(Constants.NET_INT_PARAM_IP, address.Item2.Address);
                interfaces.Add(intDict);
            }

            return interfaces;
        }

        /// <summary>
        /// Keeps the chosen interface by name in the settings.
        /// </summary>
        public void setSelectedInterface(string name)
        {
            Properties.Settings.Default.SelectedInterface = name;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The saved interface's first IPv4 address, or the first listed one when none is saved or
        /// it is gone; null when there is no interface at all.
        /// </summary>
        private UnicastIPAddressInformation getSelectedIntAddress()
        {
            List<Tuple<NetworkInterface, UnicastIPAddressInformation>> addresses = getIPv4Addresses();
            foreach (Tuple<NetworkInterface, UnicastIPAddressInformation> address in addresses)
            {
                if (address.Item1.Name == Properties.Settings.Default.SelectedInterface)
                {
                    return address.Item2;
                }
            }

            return (addresses.Count > 0) ? addresses[0].Item2 : null;
        }

        public IPAddress getSelectedIntIP()
        {
            UnicastIPAddressInformation address = getSelectedIntAddress();
            return (address != null) ? address.Address : null;
        }
        #endregion

        #region Search
        /// <summary>
        /// Clears the camera list, broadcasts a probe on both discovery ports from the selected
        /// interface and hands every reply within SEARCH_PROGRESS_TIME to DataManager. Blocks for
        /// the whole search.
        /// </summary>
        public void searchCameras()
        {
            DataManager.Instance.clearCamList();

            UnicastIPAddressInformation address = getSelectedIntAddress();
            if (address == null)
            {
                return;
            }

            // The broadcast address is the interface address with the host bits of its mask set.
            byte[] broadcastBytes = address.Address.GetAddressBytes();
            byte[] maskBytes = address.IPv4Mask.GetAddressBytes();
            for (int i = 0; i < broadcastBytes.Length; i++)
            {
                broadcastBytes[i] |= (byte)~maskBytes[i];
            }
            IPAddress broadcast = new IPAddress(broadcastBytes);

            // One socket per port, so each reply is known to answer the Winbond or the HiSilicon probe.
            List<Tuple<Socket, Constants.ECameraChipset>> probes = new List<Tuple<Socket, Constants.ECameraChipset>>();
            try
            {
                probes.Add(Tuple.Create(sendProbe(address.Address, new IPEndPoint(broadcast, Constants.WINBOND_DISC_PORT)), Constants.ECameraChipset.Winbond));
                probes.Add(Tuple.Create(sendProbe(address.Address, new IPEndPoint(broadcast, Constants.HISILICON_BC_DISC_PORT)), Constants.ECameraChipset.HiSilicon));

                Stopwatch searchTime = Stopwatch.StartNew();
                while (searchTime.ElapsedMilliseconds < Constants.SEARCH_PROGRESS_TIME)
                {
                    foreach (Tuple<Socket, Constants.ECameraChipset> probe in probes)
                    {
                        receiveSearchReply(probe.Item1, probe.Item2);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                foreach (Tuple<Socket, Constants.ECameraChipset> probe in probes)
                {
                    probe.Item1.Close();
                }
            }
        }

        private Socket sendProbe(IPAddress localIP, IPEndPoint target)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
            socket.ReceiveTimeout = Constants.SEARCH_RECV_TIMEOUT;
            socket.Bind(new IPEndPoint(localIP, 0));

            byte[] probe = Encoding.ASCII.GetBytes("SEARCH");
            socket.SendTo(probe, target);

            return socket;
        }

        /// <summary>
        /// Waits up to SEARCH_RECV_TIMEOUT for one reply and hands it to the chipset's parser.
        /// </summary>
        private void receiveSearchReply(Socket socket, Constants.ECameraChipset chipset)
        {
            byte[] buffer = new byte[Constants.RECV_BUFFER_SIZE];
            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                int length = socket.ReceiveFrom(buffer, ref sender);

                Dictionary<string, object> camDict = new Dictionary<string, object>();
                camDict.Add(Constants.OUTPUT_PARAM_BYTES, buffer.SubArray(0, length));
                camDict.Add(Constants.OUTPUT_PARAM_IP, ((IPEndPoint)sender).Address);
                camDict.Add(Constants.OUTPUT_PARAM_CHIPSET, chipset);

                if (chipset == Constants.ECameraChipset.Winbond)
                {
                    DataManager.Instance.parseWinbondSearchData(camDict);
                }
                else
                {
                    DataManager.Instance.parseHiSiliconSearchData(camDict);
                }
            }
            catch (SocketException)
            {
                // no reply within the receive timeout
            }
        }
        #endregion
    }
}
