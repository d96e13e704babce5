/*
 * Keeps a shared in-memory list of discovered cameras, each one a dictionary of string keys such
 * as "cam_ipaddr" and "cam_macaddr", behind a lazily created singleton whose syncRoot lock guards
 * the list. The two parse…SearchData methods turn a raw discovery reply (bytes, sender IP and
 * chipset) into a camera dictionary, drop it when its MAC address is already listed, and hand it
 * to addCamDict, which re-sorts the list by IP address so that list indexes follow address order.
 * Callers then read and write fields by index or MAC address, and can mark one entry as the camera
 * being updated. Usernames and passwords are kept per camera in the application settings, keyed by
 * the camera's IP text, with passwords stored encrypted under a fixed key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using CustomExtensions;

namespace GalteRo
{
    /// <summary>
    /// Every field is static, so all callers share one camera list. An index obtained earlier can
    /// point at a different camera after any add, because each add re-sorts the list.
    /// </summary>
    public sealed class DataManager
    {
        /// <summary>
        /// volatile lets the unlocked first check in Instance see a fully built object.
        /// </summary>
        private static volatile DataManager instance;
        /// <summary>
        /// The same lock guards both singleton creation and every read or change of camList.
        /// </summary>
        private static object syncRoot = new Object();
        private static List<Dictionary<string, object>> camList;
        /// <summary>
        /// Read and written without the lock. It holds a reference to a list entry rather than an
        /// index, so it follows that camera when sorting moves it, and clearCamList does not reset
        /// it.
        /// </summary>
        private static Dictionary<string, object> updateCam = null;

        private DataManager()
        {
            // Assigns the static list, which Instance lets happen only once.
            camList = new List<Dictionary<string, object>>();
        }

        ~DataManager()
        {
            camList = null;
        }

        public static DataManager Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // second check stops two threads that both passed the first one from each creating
                // an instance.
                if(instance == null)
                {
                    lock(syncRoot)
                    {
                        if(instance == null)
                            instance = new DataManager();
                    }
                }

                return instance;
            }
        }

        // SHARED

        public object JsonConvert
        {
            get; private set;
        }

        public int getNumberOfCams()
        {
            lock (syncRoot)
            {
                return camList.Count;
            }
        }

        public void clearCamList()
        {
            lock (syncRoot)
            {
                // updateCam is left as it was, so it can still refer to a camera that is no longer
                // listed.
                camList.Clear();
            }
        }

        private void addCamDict(Dictionary<string, object> dict)
        {
            // A null dictionary is ignored, so the list never gains null entries through this
            // path.
            if(dict != null)
            {
                lock(syncRoot)
                {
                    camList.Add(dict);
                    // Sorting after every insert keeps the list in CompareIPAddress order: entries
                    // without an IP come first, then IPv4 before IPv6, then by address bytes.
                    // List.Sort is not stable, so two entries with equal IPs may swap places.
                    camList.Sort(CompareIPAddress);
                }
            }
        }

        /// <summary>
        /// Returns null for an out-of-range index (the exception is swallowed), for a null entry,
        /// or for a missing key, so callers cannot tell these cases apart.
        /// </summary>
        public object getCamObjectForKey(string key, int index)
        {
            lock (syncRoot)
            {
                try
                {
                    Dictionary<string, object> camDict = camList[index];
                    if (camDict != null)
                    {
                        object outObject = null;
                        camDict.TryGetValue(key, out outObject);
                        return outObject;
                    }

                }
                catch (Exception) { }
            }

            return null;
        }

        /// <summary>
        /// Matches the MAC text by exact, case-sensitive string equality. An entry without a
        /// cam_macaddr value makes camMAC null, the Equals call throws, and the catch ends the
        /// search and returns null.
        /// </summary>
        public object getCamObjectForKey(string key, string macAddr)
        {
            lock (syncRoot)
            {
                try
                {
                    foreach (Dictionary<string, object> cam in camList)
                    {
                        if (cam != null)
                        {
                            object outObject = null;
                            cam.TryGetValue("cam_macaddr", out outObject);

                            string camMAC = (string)outObject;
                            if (camMAC.Equals(macAddr))
                            {
                                outObject = null;
                                cam.TryGetValue(key, out outObject);

                                return outObject;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            
            return null;
        }

        /// <summary>
        /// Adds the key or overwrites its value in place. A bad index is silently ignored.
        /// </summary>
        public void setCamObjectForKey(string key, object newObject, int index)
        {
            lock (syncRoot)
            {
                try
                {
                    Dictionary<string, object> camDict = camList[index];
                    if (camDict != null)
                    {
                        camDict[key] = newObject;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// -1 clears the selection. Any other out-of-range index throws inside the try and leaves
        /// the previous selection in place.
        /// </summary>
        public void setCamObjectForUpdate(int index)
        {
            if(index == -1)
            {
                updateCam = null;
                return;
            }

            lock (syncRoot)
            {
                try
                {
                    Dictionary<string, object> camDict = camList[index];
                    if (camDict != null)
                    {
                        updateCam = camDict;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns the live list entry, so changes made through it also show in the list.
        /// </summary>
        public Dictionary<string, object> getUpdateCamObject()
        {
            return updateCam;
        }

        // ARRAY

        public bool macAddrExists(string newMAC)
        {
            lock (syncRoot)
            {
                try
                {
                    foreach (Dictionary<string, object> cam in camList)
                    {
                        if (cam != null)
                        {
                            object outObject = null;
                            cam.TryGetValue("cam_macaddr", out outObject);

                            string camMAC = (string)outObject;
                            if (camMAC.Equals(newMAC))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            return false;
        }

        /// <summary>
        /// Same scan as macAddrExists, but returns the entry's position, or -1 when the MAC is not
        /// found or the scan throws.
        /// </summary>
        private int macAddrExistsAt(string newMAC)
        {
            lock (syncRoot)
            {
                try
                {
                    foreach (Dictionary<string, object> cam in camList)
                    {
                        if (cam != null)
                        {
                            object outObject = null;
                            cam.TryGetValue("cam_macaddr", out outObject);

                            string camMAC = (string)outObject;
                            if (camMAC.Equals(newMAC))
                            {
                                return camList.IndexOf(cam);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            return -1;
        }

        private string parseWinbondSubData(byte[] data, int index, int length)
        {
            byte[] arrayBytes = data.SubArray(index, length);

            StringBuilder sb = new StringBuilder();
            sb.Append(arrayBytes[0]);
            sb.Append(".");
            sb.Append(arrayBytes[1]);
            sb.Append(".");
            sb.Append(arrayBytes[2]);
            sb.Append(".");
            sb.Append(arrayBytes[3]);

            return sb.ToString();
        }

        /// <summary>
        /// Needs the keys output_bytes, output_ip and output_chipset. A missing key, a wrong type
        /// or a buffer too short for the fixed offsets throws, and the catch drops the reply
        /// without adding anything.
        /// </summary>
        public void parseWinbondSearchData(Dictionary<string, object> camDict)
        {
            try
            {
                byte[] outputBytes = (byte[])camDict["output_bytes"];
                IPAddress camIP = (IPAddress)camDict["output_ip"];
                Constants.ECameraChipset camChipset = (Constants.ECameraChipset)camDict["output_chipset"];

                IPAddress selectedIntIP = NetworkManager.Instance.getSelectedIntIP();
                // Drops a reply whose sender IP is the selected local interface address.
                if (camIP.Equals(selectedIntIP))
                {
                    return;
                }

                // MAC
                byte[] macAddrData = outputBytes.SubArray(23, 12);
                // The 12 bytes from offset 23 hold the MAC as hex text without separators.
                string macAddrString = System.Text.Encoding.UTF8.GetString(macAddrData);
                // The match succeeds when at least one hex digit appears anywhere in the text.
                if(!Regex.Match(macAddrString, "[A-Fa-f0-9]", RegexOptions.IgnoreCase).Success)
                {
                    return;
                }

                // Inserts colons every two characters, e.g. "001122AABBCC" becomes
                // "00:11:22:AA:BB:CC". Letter case is kept as received, which matters because MAC
                // lookups are case-sensitive.
                StringBuilder sb = new StringBuilder();
                sb.Append(macAddrString.Substring(0, 2));
                sb.Append(":");
                sb.Append(macAddrString.Substring(2, 2));
                sb.Append(":");
                sb.Append(macAddrString.Substring(4, 2));
                sb.Append(":");
                sb.Append(macAddrString.Substring(6, 2));
                sb.Append(":");
                sb.Append(macAddrString.Substring(8, 2));
                sb.Append(":");
                sb.Append(macAddrString.Substring(10, 2));
                string camMAC = sb.ToString();
                
                if (macAddrExists(camMAC))
                {
                    return;
                }
                
                Dictionary<string, object> newCamDict = new Dictionary<string, object>();

                newCamDict.Add("cam_ipaddr", camIP);
                newCamDict.Add("cam_macaddr", camMAC);
                newCamDict.Add("cam_chipset", camChipset);

                // NAME
                byte[] camNameData = outputBytes.SubArray(36, 20);
                // The name field is the 20 bytes from offset 36, padded with NUL characters.
                string camName = System.Text.Encoding.UTF8.GetString(camNameData);

                // NOTE: find \0 value to truncate the string properly
                int nameNullIndex = camName.IndexOf("\0");
                if (nameNullIndex >= 0)
                {
                    camName = camName.Substring(0, nameNullIndex);
                }

                // An empty name, for example when the field starts with NUL, is replaced by a
                // fixed default name.
                if (camName.Length == 0)
                {
                    camName = "MELVARA VGA Series";
                }

                newCamDict.Add("cam_name", camName);

                // SUBNET
                string camSubnet = parseWinbondSubData(outputBytes, 61, 4);

                // GATEWAY
                string camGateway = parseWinbondSubData(outputBytes, 65, 4);

                // DNSSVR
                string camDNSSVR = parseWinbondSubData(outputBytes, 69, 4);

                // SOFTWARE
                string camSoftware = parseWinbondSubData(outputBytes, 77, 4);

                // WEBUI
                string camWebUI = parseWinbondSubData(outputBytes, 81, 4);

                // DHCP
                bool camDHCP = Convert.ToBoolean(outputBytes[87]);

                // PORT
                int camPortInt = Int32.Parse(System.BitConverter.ToString(outputBytes.SubArray(85, 2), 0).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
                // The port is bytes 85 and 86 read big-endian through their hex text, e.g. 0x1F,
                // 0x90 give "1F-90", then "1F90", then 8080. It is stored as a string, as in the
                // other parser.
                string camPort = string.Format("{0}", camPortInt);

                // The address fields come from four-byte blocks at offsets 61 (subnet), 65
                // (gateway), 69 (DNS), 77 (firmware) and 81 (web UI), each written in dotted form.
                newCamDict.Add("cam_subnet", camSubnet);
                newCamDict.Add("cam_gateway", camGateway);
                newCamDict.Add("cam_dnssvr", camDNSSVR);
                newCamDict.Add("cam_firmware", camSoftware);
                newCamDict.Add("cam_webui", camWebUI);
                // DHCP is on when byte 87 is non-zero.
                newCamDict.Add("cam_dhcp", camDHCP);
                newCamDict.Add("cam_port", camPort);

                addCamDict(newCamDict);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Reads a text reply made of "Name=value" fields. A value is taken with a lookbehind regex
        /// and becomes an empty string when its field is absent.
        /// </summary>
        public void parseHiSiliconSearchData(Dictionary<string, object> camDict)
        {
            try
            {
                byte[] outputBytes = (byte[])camDict["output_bytes"];
                // Unlike parseWinbondSearchData, a reply from the selected interface's own IP is
                // not filtered out here.
                IPAddress camIP = (IPAddress)camDict["output_ip"];

                Constants.ECameraChipset camChipset = (Constants.ECameraChipset)camDict["output_chipset"];

                // Decodes the whole buffer as UTF-8 so the regexes can search every field.
                string outputString = System.Text.Encoding.UTF8.GetString(outputBytes);

                // MAC
                string macAddr = Regex.Match(outputString, "(?<=MAC=)[A-Fa-f0-9:]*", RegexOptions.IgnoreCase).ToString();
                // The MAC value is extracted before this check. A reply with "MAC=" but no hex
                // digits or colons after it still passes and gets an empty MAC.
                if(!Regex.Match(outputString, "MAC=", RegexOptions.IgnoreCase).Success)
                {
                    return;
                }

                // Skips cameras whose MAC text is already listed, compared case-sensitively.
                if (macAddrExists(macAddr))
                {
                    return;
                }

                Dictionary<string, object> newCamDict = new Dictionary<string, object>();

                newCamDict.Add("cam_ipaddr", camIP);
                newCamDict.Add("cam_macaddr", macAddr);

                // CAM ID
                string camID = Regex.Match(outputString, "(?<=Device-ID=)[A-Za-z0-9]*", RegexOptions.IgnoreCase).ToString();

                // NAME
                string camNameRAW = Regex.Match(outputString, "(?<=Device-Model=)[A-Za-z0-9-._ ]*", RegexOptions.IgnoreCase).ToString();

                // P2P
                string camP2PString = Regex.Match(outputString, "(P2P-ID=)", RegexOptions.IgnoreCase).ToString();
                string camP2PRegexValue = "(?<=Device-Name=)[]^[~_A-Za-z0-9-.,'?!:#$%()*+/<>@|= }{]{1,16}";
                // A "P2P-ID=" field switches the chipset to NT9852, stores p2p_id, and widens the
                // Device-Name pattern so the name may also contain a backtick, an ampersand, a
                // double quote and a backslash. Both patterns take 1 to 16 characters.
                if (!String.IsNullOrEmpty(camP2PString))
                {
                    camP2PRegexValue = "(?<=Device-Name=)[]^[~_A-Za-z0-9-.,'?!:#$%()*+/<>@|=`&\"\\\\ }{]{1,16}";
                    string camP2P = Regex.Match(outputString, "(?<=P2P-ID=)[A-Za-z0-9-]*", RegexOptions.IgnoreCase).ToString();
                    newCamDict.Add("p2p_id", camP2P);
                    camChipset = Constants.ECameraChipset.NT9852;
                }
                newCamDict.Add("cam_chipset", camChipset);

                // Device-Name is preferred. When it does not match, the Device-Model text is used,
                // which may itself be empty.
                string camName = Regex.Match(outputString, camP2PRegexValue, RegexOptions.IgnoreCase).ToString();
                if (String.IsNullOrEmpty(camName))
                {
                    camName = camNameRAW;
                }

                // SUBNET
                string camSubnet = Regex.Match(outputString, "(?<=MASK=)[0-9.]*", RegexOptions.IgnoreCase).ToString();

                // GATEWAY
                string camGateway = Regex.Match(outputString, "(?<=Gateway=)[0-9.]*", RegexOptions.IgnoreCase).ToString();

                // SOFTWARE
                string camSoftware = Regex.Match(outputString, "(?<=Software-Version=)[A-Za-z0-9.]*", RegexOptions.IgnoreCase).ToString();

                // WEBUI
                string camWebUI = Regex.Match(outputString, "(?<=Web-Version=)[A-Za-z0-9.]*", RegexOptions.IgnoreCase).ToString();

                // PORT
                string camPort = Regex.Match(outputString, "(?<=Http-Port=)[0-9]*", RegexOptions.IgnoreCase).ToString();

                // DHCP
                bool camDHCP = Convert.ToBoolean(Convert.ToInt32(Regex.Match(outputString, "(?<=Dhcp=)[0-9]*", RegexOptions.IgnoreCase).ToString()));

                // DNSSVR
                string camDNSSVR = Regex.Match(outputString, "(?<=Fdns=)[0-9.]*", RegexOptions.IgnoreCase).ToString();

                // Reached only if the Dhcp value parsed: with no digits after "Dhcp=" the match is
                // empty, Convert.ToInt32 throws and the catch drops the camera. Other absent
                // fields are stored as empty strings.
                newCamDict.Add("cam_id", camID);
                newCamDict.Add("cam_name", camName);
                newCamDict.Add("cam_subnet", camSubnet);
                newCamDict.Add("cam_gateway", camGateway);
                newCamDict.Add("cam_firmware", camSoftware);
                newCamDict.Add("cam_webui", camWebUI);
                newCamDict.Add("cam_port", camPort);
                newCamDict.Add("cam_dhcp", camDHCP);
                newCamDict.Add("cam_dnssvr", camDNSSVR);

                // Adding re-sorts the list, so the new camera takes its place in IP order.
                addCamDict(newCamDict);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true when no cam_user value is stored, and also for an invalid index, since the
        /// lookup then returns null.
        /// </summary>
        public bool authRequired(int index)
        {
            if(getCamObjectForKey("cam_user", index) == null)
            {
                return true;
            }

            return false;
            
        }

        public string getDefaultCameraURL(int index)
        {
            string camURL = null;

            try
            {
                IPAddress camIP = (IPAddress)getCamObjectForKey("cam_ipaddr", index);
                string camPort = (string)getCamObjectForKey("cam_port", index);
                camURL = string.Format("http://{0}:{1}", camIP.ToString(), camPort);
            }
            catch(Exception) { }

            return camURL;
        }

        public string getDefaultUsername(int index)
        {
            // Step 1: Determine if any user accounts are saved
            string details = null;
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                string ipString = camIP.ToString();
                // The settings string is parsed again on every call. Because entries are keyed by
                // IP text, saved details follow the address, not the camera's MAC.
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Usernames);
                if (dict.ContainsKey(ipString))
                {
                    details = dict[ipString];
                }
            }

            return details;
        }

        public string getDefaultPassword(int index)
        {
            // Step 1: Determine if any user accounts are saved
            string details = null;
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                string ipString = camIP.ToString();
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Passwords);
                if (dict.ContainsKey(ipString))
                {
                    // Decrypts with the same fixed key that saveDefaultPassword encrypts with.
                    details = Encrypt.DecryptString(dict[ipString], "!=INCT=!");
                }
            }

            return details;
        }

        /// <summary>
        /// Saves the username under the camera's IP address text, replacing an earlier one, and
        /// writes the settings to disk. Nothing is saved when there is no camera at this index.
        /// </summary>
        public void saveDefaultUsername(int index, string username)
        {
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Usernames);
                dict[camIP.ToString()] = username;

                Properties.Settings.Default.Usernames = DictionaryExtension.stringDictionaryToString(dict);
                // Each save writes the whole serialized dictionary back to the setting and saves
                // the settings at once.
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Saves the password encrypted with the key that getDefaultPassword decrypts it with.
        /// </summary>
        public void saveDefaultPassword(int index, string password)
        {
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Passwords);
                dict[camIP.ToString()] = Encrypt.EncryptString(password, "!=INCT=!");

                Properties.Settings.Default.Passwords = DictionaryExtension.stringDictionaryToString(dict);
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns the removed username, or null when none was stored. The settings are rewritten
        /// only when an entry was actually removed.
        /// </summary>
        public string removeDefaultUsername(int index)
        {
            string details = null;
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                string ipString = camIP.ToString();
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Usernames);
                if (dict.ContainsKey(ipString))
                {
                    details = dict[ipString];
                    dict.Remove(ipString);

                    Properties.Settings.Default.Usernames = DictionaryExtension.stringDictionaryToString(dict);
                    Properties.Settings.Default.Save();
                }
            }

            return details;
        }

        public string removeDefaultPassword(int index)
        {
            string details = null;
            IPAddress camIP = Instance.getCamObjectForKey("cam_ipaddr", index) as System.Net.IPAddress;
            if (camIP != null)
            {
                string ipString = camIP.ToString();
                var dict = DictionaryExtension.parseToStringDictionary(Properties.Settings.Default.Passwords);
                if (dict.ContainsKey(ipString))
                {
                    // The stored value is decrypted before removal, so the caller gets the plain
                    // password back.
                    details = Encrypt.DecryptString(dict[ipString], "!=INCT=!");
                    dict.Remove(ipString);

                    Properties.Settings.Default.Passwords = DictionaryExtension.stringDictionaryToString(dict);
                    Properties.Settings.Default.Save();
                }
            }

            return details;
        }

        static int CompareIPAddress(Dictionary<string, object> x, Dictionary<string, object> y)
        {
            IPAddress xIP = null;
            IPAddress yIP = null;

            object output = null;
            x.TryGetValue("cam_ipaddr", out output);
            if(output != null)
            {
                xIP = (IPAddress)output;
            }

            output = null;
            y.TryGetValue("cam_ipaddr", out output);
            if (output != null)
            {
                yIP = (IPAddress)output;
            }

            if (xIP == null)
            {
                if (yIP == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (yIP == null)
                    return 1;

                byte[] xBytes = xIP.GetAddressBytes();
                byte[] yBytes = yIP.GetAddressBytes();

                if (xBytes.Length != yBytes.Length)
                {
                    // Compares only the byte counts, so IPv4 and IPv6 addresses never interleave.
                    return xBytes.Length.CompareTo(yBytes.Length);
                }

                for (int i = 0; i < xBytes.Length; i++)
                {
                    if (xBytes[i] != yBytes[i])
                    {
                        return xBytes[i].CompareTo(yBytes[i]);
                    }
                }

                return 0;
            }
        }
    }
}
