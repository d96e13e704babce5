/*
 * Collects values shared across the program as compile-time constants: string keys that label
 * network-interface, query-result, camera-parameter and SD-content entries, plus discovery ports,
 * multicast addresses, CGI request paths for each camera chipset family, timeouts and buffer
 * sizes. Nested enums give fixed integer codes for chipset, address-setting outcome, file type,
 * chosen action, and update result and progress. Because these are const, each value is compiled
 * into the code that uses it, so changing one requires rebuilding every user.
 */
using System;

namespace GalteRo
{
    // Tool Constants
    public static class Constants
    {
        // This file contains constants and enumerated objects, used throughout the program

        // Build Revision Number
        public const Int32 BUILD_REVISION = 12;

        // Constant Timeout of each Scan
        public const double SEARCH_PROGRESS_TIME = 1800;
        /// <summary>
        /// Both scan times are double, while the connection timeouts below are int.
        /// </summary>
        public const double SEARCH_AUTO_TIME = 5000;

        // Network Interface list layout parameters
        public const String NET_INT_PARAM_NAME = "net_name";
        public const String NET_INT_PARAM_DESC = "net_description";
        public const String NET_INT_PARAM_IP = "net_ip";
        public const String NET_INT_PARAM_INDEX = "net_index";

        // Constants to identify connection parameters
        public const int SEARCH_RECV_TIMEOUT = 300;
        public const int RECV_BUFFER_SIZE = 2048;
        public const int SOCKET_RECV_TIMEOUT = 1000;
        public const int SEND_BUFFER_SIZE = 2048;
        /// <summary>
        /// This is the longest receive wait here: five times SOCKET_RECV_TIMEOUT (5000 against
        /// 1000).
        /// </summary>
        public const int UPDATE_RECV_TIMEOUT = 5000;

        // Subset of Query Result Header Keys
        public const String OUTPUT_PARAM_IP = "output_ip";
        public const String OUTPUT_PARAM_BYTES = "output_bytes";
        public const String OUTPUT_PARAM_CHIPSET = "output_chipset";

        // Subset of Network Parameter Keys
        public const String CAM_PARAM_NAME = "cam_name";
        public const String CAM_PARAM_CHIPSET = "cam_chipset";
        public const String CAM_PARAM_IPADDR = "cam_ipaddr";
        public const String CAM_PARAM_MACADDR = "cam_macaddr";
        public const String CAM_PARAM_PORT = "cam_port";
        public const String CAM_PARAM_SUBNET = "cam_subnet";
        public const String CAM_PARAM_GATEWAY = "cam_gateway";
        public const String CAM_PARAM_DNSSVR = "cam_dnssvr";
        public const String CAM_PARAM_DHCP = "cam_dhcp";
        public const String CAM_PARAM_FIRMWARE = "cam_firmware";
        public const String CAM_PARAM_WEBUI = "cam_webui";
        public const String CAM_PARAM_USER = "cam_user";
        public const String CAM_PARAM_PWD = "cam_pwd";
        /// <summary>
        /// This key has no "cam_" prefix, unlike its neighbours, so camera keys cannot be picked
        /// out by that prefix alone.
        /// </summary>
        public const String CAM_PARAM_P2P_ID = "p2p_id";
        public const String CAM_PARAM_DEVICE_ID = "cam_id";

        /// <summary>
        /// SD-card status and space keys for the camera parameter set.
        /// </summary>
        public const String CAM_PARAM_SD_STATUS = "cam_sdstatus";
        public const String CAM_PARAM_SD_FREE_SPACE = "cam_sdfreespace";
        public const String CAM_PARAM_SD_TOTAL_SPACE = "cam_sdtotalspace";

        // Consts for Inverse Spektrum Cameras
        public const int WINBOND_DISC_PORT = 10000;
        public const string WINBOND_GET_MISC = "/get_misc.cgi";
        /// <summary>
        /// Ends at "alias=", so the new name is appended directly, for example
        /// "/set_alias.cgi?alias=Garage".
        /// </summary>
        public const string WINBOND_SET_ALIAS = "/set_alias.cgi?alias=";

        // Constants for HiSilicon / Gen3 and FullHD Cameras
        public const int HISILICON_DISC_PORT = 8002;
        /// <summary>
        /// Broadcast discovery uses its own port, apart from the multicast port 8002.
        /// </summary>
        public const int HISILICON_BC_DISC_PORT = 12222;
        public const string HISILICON_DISC_ADDR = "239.255.255.250";
        public const string HISILICON_IN_DISC_ADDR = "239.255.250.150";

        /// <summary>
        /// Every HiSilicon command goes to the same param.cgi and is selected by its cmd value.
        /// </summary>
        public const string HISILICON_SERVINFO = "/cgi-bin/hi3510/param.cgi?cmd=getserverinfo";
        public const string HISILICON_SDFORMAT = "/cgi-bin/hi3510/param.cgi?cmd=sdfrmt";
        public const string HISILICON_SDSTOP = "/cgi-bin/hi3510/param.cgi?cmd=sdstop";
        public const string HISILICON_SD_PATH = "/sd/";
        public const string HISILICON_SET_OVERLAYATTR = "/cgi-bin/hi3510/param.cgi?cmd=setoverlayattr&-region=1&-show=1";

        /// <summary>
        /// A verbatim string that lists characters separated by spaces, not a bracketed character
        /// class.
        /// </summary>
        public const string HISILICON_NAME_PATTERN = @"A-Z a-z 0-9 . , ' ? ! : # $ % ( ) * + _ - / < > @ [ ] ^ { } | ~";

        // Constants for New NT9852 / Generation4 Cameras
        public const string NT9852_SERVINFO = "/param.cgi?cmd=getserverinfo&cmd=getsdinfo";
        /// <summary>
        /// Uses the same cmd values as HiSilicon but at /param.cgi in the root, and the server-info
        /// request above asks for getsdinfo in the same call.
        /// </summary>
        public const string NT9852_SDFORMAT = "/param.cgi?cmd=sdfrmt";
        public const string NT9852_SDSTOP = "/param.cgi?cmd=sdstop";
        /// <summary>
        /// Both chipset families use the same "/sd/" path.
        /// </summary>
        public const string NT9852_SD_PATH = "/sd/";
        public const string NT9852_SET_OVERLAYATTR = "/param.cgi?cmd=setoverlayattr&-region=1&-show=1";

        /// <summary>
        /// Keys for each SD-card entry: its path, date and size.
        /// </summary>
        public const string SD_CONTENT_PATH = "content_path";
        public const string SD_CONTENT_DATE = "content_date";
        public const string SD_CONTENT_SIZE = "content_size";

        // The Standard Timeout for HTTP Requests
        public const int HTTP_REQUEST_TIMEOUT = 15000;

        // Camera Chipset Enumeration
        public enum ECameraChipset
        {
            /// <summary>
            /// Explicit values keep each chipset's code fixed even if members are reordered.
            /// </summary>
            Winbond = 0,
            HiSilicon = 1,
            NT9852 = 2
        }

        public enum ESetNetAddr
        {
            Succeed = 0,
            Unauthorized = 1,
            ConnectionError = 2
        }

        // File Types (Firmware / Web-User Inferface)
        public enum EFileType
        {
            Firmware = 0,
            WebUI = 1
        }

        // Enumeration of possible selected Actions
        public enum ESelectedAction
        {
            None = 0,
            Rename = 1,
            Reboot = 2
        }

        /// <summary>
        /// Outcome of a file transfer, separate from the staged progress in EUpdateStatus.
        /// </summary>
        public enum EUpdateResult
        {
            Succeed = 0,
            FileOpenError = 1,
            TransmissionError = 2
        }

        // States of an online update, as UpdateProcess reports them
        public enum EUpdateStatus
        {
            /// <summary>
            /// Success is 4 and each error or refusal is numbered after it, so any value above 4
            /// marks a failed or refused update.
            /// </summary>
            None = 0,
            Downloading = 1,
            Preparing = 2,
            Installing = 3,
            Success = 4,
            DownloadError = 5,
            PrepareError = 6,
            InstallError = 7,
            Forbidden = 8
        }
    }
}
