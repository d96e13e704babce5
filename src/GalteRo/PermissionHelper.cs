/*
 * Defines camera user rights as bit flags, tests a raw uint rights value against an EUserRights
 * mask, and shows a WPF warning box that lists the rights in a mask. Rights held by a user are
 * plain uint numbers, so callers pass that number together with an EUserRights mask to
 * hasPermission or hasAnyPermission. The USER_RIGHTS_* constants are prebuilt masks for those
 * checks. When a check fails, showPermissionDeniedAlert turns the mask into localized lines looked
 * up in the Strings resource and shows them over the given window.
 */
using System.Resources;
using System.Text;
using System.Windows;

namespace GalteRo
{
    /// <summary>
    /// Holds only a nested enum, constants and static methods, so it keeps no state and its methods
    /// can be called in any order.
    /// </summary>
    class PermissionHelper
    {

        /// <summary>
        /// Definitions of the user rights in MELVARA Cameras
        /// </summary>
        public enum EUserRights : uint
        {
            /// <summary>
            /// Each right other than None, OnvifAll, MaxExternalRight and Internal is a single bit,
            /// so rights combine with | and are tested with &amp;.
            /// </summary>
            None                = 0x00000000,
            Minimal             = 0x00000001,
            ChangeUserData      = 0x00000002,
            AccessBasicAuth     = 0x00000004,
            AccessP2P           = 0x00000008,
            ReceivePush         = 0x00000010,
            AccessMedia         = 0x00000020,
            GetRtsp             = 0x00000040,
            AccessSd            = 0x00000080,
            AccessSound         = 0x00000100,
            AccessRelay         = 0x00000200,
            AccessWhitelight    = 0x00000400,
            UsePtz              = 0x00000800,
            SetMedia            = 0x00001000,
            SetAlarmRec         = 0x00002000,
            SetPtz              = 0x00004000,
            SetSystem           = 0x00008000,
            OnvifUser           = 0x00010000,
            OnvifOperator       = 0x00020000,
            OnvifAdmin          = 0x00040000,
            /// <summary>
            /// OnvifAll is the union of the three Onvif bits: 0x10000 | 0x20000 | 0x40000 =
            /// 0x70000.
            /// </summary>
            OnvifAll            = 0x00070000,
            /// <summary>
            /// MaxExternalRight sets every bit from Minimal (bit 0) through OnvifAdmin (bit 18), so
            /// 0x7FFFF = 2^19 - 1; it is a mask, not a single right.
            /// </summary>
            MaxExternalRight    = 0x0007FFFF,

            /// <summary>
            /// Internal uses the top bit (bit 31), which lies outside MaxExternalRight.
            /// </summary>
            Internal            = 0x80000000
        }

        /// <summary>
        /// Exemplary package for user rights which could be required for administrator access
        /// </summary>
        public const EUserRights USER_RIGHTS_ADMIN = (EUserRights.Minimal | EUserRights.ChangeUserData | EUserRights.AccessBasicAuth | EUserRights.AccessP2P | EUserRights.ReceivePush | EUserRights.AccessMedia | EUserRights.GetRtsp | EUserRights.AccessSd | EUserRights.AccessSound | EUserRights.AccessRelay | EUserRights.AccessWhitelight | EUserRights.UsePtz | EUserRights.SetMedia | EUserRights.SetAlarmRec | EUserRights.SetPtz | EUserRights.SetSystem | EUserRights.OnvifAdmin);
        /// <summary>
        /// Exemplary package for user rights which could be required for operator access
        /// </summary>
        public const EUserRights USER_RIGHTS_OPERATOR = (EUserRights.Minimal | EUserRights.ChangeUserData | EUserRights.AccessBasicAuth | EUserRights.ReceivePush | EUserRights.AccessMedia | EUserRights.GetRtsp | EUserRights.AccessSd | EUserRights.AccessSound | EUserRights.AccessRelay | EUserRights.AccessWhitelight | EUserRights.UsePtz);
        /// <summary>
        /// Exemplary package for user rights which could be required for guest access
        /// </summary>
        public const EUserRights USER_RIGHTS_GUEST = (EUserRights.Minimal | EUserRights.AccessBasicAuth | EUserRights.AccessMedia | EUserRights.GetRtsp);
        /// <summary>
        /// Exemplary package for user rights which could be required for operator access 
        /// for external-only resources (only these packages manageable)
        /// </summary>
        public const EUserRights USER_RIGHTS_OP_EXT = (EUserRights.AccessP2P | EUserRights.SetMedia | EUserRights.SetAlarmRec | EUserRights.SetPtz);
        /// <summary>
        /// Exemplary package for user rights which could be required for guest access 
        /// for external-only resources (only these packages manageable)
        /// </summary>
        public const EUserRights USER_RIGHTS_GUEST_EX = (EUserRights.ReceivePush | EUserRights.AccessSd | EUserRights.AccessSound | EUserRights.AccessRelay | EUserRights.AccessWhitelight | EUserRights.UsePtz);

        /// <summary>
        /// Tells if the specified user rights contain a specific user right
        /// </summary>
        /// <param name="rights">User rights</param>
        /// <param name="permission">User right to check against the user rights</param>
        public static bool hasPermission(uint rights, EUserRights permission)
        {
            // Every bit of permission must be present. With rights 0x23 and permission
            // GetRtsp|AccessMedia (0x60), 0x23 & 0x60 = 0x20, which is not 0x60, so the result is
            // false. Passing None always gives true, because 0 & anything equals 0.
            return (rights & (uint)permission) == (uint)permission;
        }

        /// <summary>
        /// Tells if the specified user rights contain any of the user right in the bitmask
        /// </summary>
        /// <param name="rights">User rights</param>
        /// <param name="permission">User rights bitmask to check against the user rights</param>
        public static bool hasAnyPermission(uint rights, EUserRights permission)
        {
            // One shared bit is enough. With rights 0x23 and mask 0x60, 0x23 & 0x60 = 0x20, which
            // is not zero, so the result is true. Passing None always gives false.
            return (rights & (uint)permission) != (uint)EUserRights.None;
        }

        /// <summary>
        /// Shows a modal warning over window that lists the rights in mask. Fifteen rights have a
        /// line; Minimal, the three Onvif bits and Internal add nothing when set. The call blocks
        /// until the user presses OK and returns nothing, so it only informs.
        /// </summary>
        public static void showPermissionDeniedAlert(Window window, EUserRights mask)
        {
            string message = null;
            // Collects one "- name" line per right. Each line starts with a newline, so the list
            // follows the required-rights heading directly.
            StringBuilder missingRights = new StringBuilder();
            // Strings are looked up under this base name in the assembly of the generated Strings
            // class; GetString returns text for the current UI culture.
            ResourceManager rm = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Resources.Strings.Strings).Assembly);
            // Lines appear in the order of these checks, not in bit order. For mask
            // AccessSd|ChangeUserData (0x82), the change-user line comes first and the SD line
            // second.
            if ((mask & EUserRights.ChangeUserData) == EUserRights.ChangeUserData)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Change_User")));
            }
            if ((mask & EUserRights.AccessMedia) == EUserRights.AccessMedia)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Live_Stream")));
            }
            if ((mask & EUserRights.GetRtsp) == EUserRights.GetRtsp)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_RTSP_Stream")));
            }
            if ((mask & EUserRights.AccessSd) == EUserRights.AccessSd)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_SD_Access")));
            }
            if ((mask & EUserRights.AccessSound) == EUserRights.AccessSound)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Audio_Features")));
            }
            // P2P and push use App_Permission_* keys, while the other rights use User_Right_*
            // keys.
            if ((mask & EUserRights.AccessP2P) == EUserRights.AccessP2P)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("App_Permission_P2P")));
            }
            if ((mask & EUserRights.ReceivePush) == EUserRights.ReceivePush)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("App_Permission_Push")));
            }
            if ((mask & EUserRights.SetAlarmRec) == EUserRights.SetAlarmRec)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Alarm_Settings")));
            }
            if ((mask & EUserRights.SetMedia) == EUserRights.SetMedia)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Multimedia_Settings")));
            }
            if ((mask & EUserRights.SetSystem) == EUserRights.SetSystem)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_System_Settings")));
            }
            if ((mask & EUserRights.UsePtz) == EUserRights.UsePtz)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_PTZ_Control")));
            }
            if ((mask & EUserRights.SetPtz) == EUserRights.SetPtz)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_PTZ_Settings")));
            }
            if ((mask & EUserRights.AccessBasicAuth) == EUserRights.AccessBasicAuth)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Basic_Auth")));
            }
            if ((mask & EUserRights.AccessRelay) == EUserRights.AccessRelay)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_Relay")));
            }
            if ((mask & EUserRights.AccessWhitelight) == EUserRights.AccessWhitelight)
            {
                missingRights.Append(System.Environment.NewLine + string.Format("- {0}", rm.GetString("User_Right_White_Light")));
            }

            // A mask with none of the fifteen listed bits, such as None or Minimal alone, leaves
            // the builder empty and takes the shorter text without the required-rights heading.
            if (missingRights.Length > 0)
            {
                // Layout: denial text, blank line, contact text, blank line, the required-rights
                // heading, then the list lines.
                message = rm.GetString("Box_Msg_Permission_Denied") + System.Environment.NewLine + System.Environment.NewLine +
                    rm.GetString("Box_Msg_Permission_Contact") + System.Environment.NewLine + System.Environment.NewLine +
                    rm.GetString("User_Rights_Required") + missingRights.ToString();
            }
            else
            {
                message = rm.GetString("Box_Msg_Permission_Denied") + System.Environment.NewLine + System.Environment.NewLine +
                    rm.GetString("Box_Msg_Permission_Contact");
            }

            // Passing the owner window ties the box to it. The caption comes from the
            // Permission_Denied key, and the box has only an OK button with a warning icon.
            MessageBox.Show(window, message, rm.GetString("Permission_Denied"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
