/*
 * Lets the user pick the local interface the camera search uses, runs that search in the
 * background and lists the cameras DataManager found, one row per DataManager index. The SD card
 * and update buttons pass the selected row's index through runWithLogin. runWithLogin may go
 * through checkLogin and the Login dialog before it calls openSDContent or pushUpdate with that
 * index. checkLogin stores the accepted user and password on the camera entry, and pushUpdate
 * reads them from there. Status events from UpdateManager are written onto the matching cameras,
 * and then the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using GalteRo.Resources.Strings;

namespace GalteRo
{
    /// <summary>
    /// The program's start: interface choice, camera search and list, and the login before the SD
    /// card and online update actions.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Must run before loadInterfaces, which fills Interface_Combo.
            InitializeComponent();
            loadInterfaces();
            UpdateManager.Instance.OnStatusChanged += UpdateManager_OnStatusChanged;
        }

        #region Interfaces
        /// <summary>
        /// Shows the interface whose address the search would use, so the saved one, or the first
        /// when none is saved. The handler is attached afterwards, so only a user's choice is saved.
        /// </summary>
        private void loadInterfaces()
        {
            // Null when no interface that is up has an IPv4 address.
            IPAddress selectedIP = NetworkManager.Instance.getSelectedIntIP();
            // One item per IPv4 address, so an interface with two addresses shows twice with the
            // same Tag.
            foreach (Dictionary<string, object> netInt in NetworkManager.Instance.getNetworkInterfaces())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = string.Format("{0} ({1})", netInt[Constants.NET_INT_PARAM_DESC], netInt[Constants.NET_INT_PARAM_IP]);
                item.Tag = netInt[Constants.NET_INT_PARAM_NAME];
                Interface_Combo.Items.Add(item);
                // IPAddress compares by value, so the item whose address equals the search address
                // is selected. With selectedIP null, nothing matches.
                if (netInt[Constants.NET_INT_PARAM_IP].Equals(selectedIP))
                {
                    Interface_Combo.SelectedItem = item;
                }
            }

            Interface_Combo.SelectionChanged += Interface_Combo_SelectionChanged;
        }

        private void Interface_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem can be null when the selection is cleared, and then nothing is saved.
            ComboBoxItem item = Interface_Combo.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                // Only the name is saved, so picking an interface's second address still makes the
                // search use its first one.
                NetworkManager.Instance.setSelectedInterface((string)item.Tag);
            }
        }
        #endregion

        #region Camera list
        /// <summary>
        /// Rebuilds the rows from DataManager, so a row's index is the camera's DataManager index,
        /// and the name cells pick their template anew.
        /// </summary>
        private void refreshCamList()
        {
            // Clearing Items drops the selection, so the index is kept and set again afterwards.
            // It then points at whichever camera now has that index.
            int selectedIndex = Cam_List.SelectedIndex;
            Cam_List.Items.Clear();
            for (int i = 0; i < DataManager.Instance.getNumberOfCams(); i++)
            {
                CamListEntry entry = new CamListEntry();
                entry.Name = camString(Constants.CAM_PARAM_NAME, i);
                entry.IP = camString(Constants.CAM_PARAM_IPADDR, i);
                entry.Port = camString(Constants.CAM_PARAM_PORT, i);
                entry.MAC = camString(Constants.CAM_PARAM_MACADDR, i);
                // Only a boxed true shows as on; null, false or a non-bool value shows as off.
                entry.DHCP = (true.Equals(DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_DHCP, i))) ? Strings.Generic_on : Strings.Generic_off;
                entry.Subnet = camString(Constants.CAM_PARAM_SUBNET, i);
                entry.Gateway = camString(Constants.CAM_PARAM_GATEWAY, i);
                entry.DNS = camString(Constants.CAM_PARAM_DNSSVR, i);
                entry.Firmware = camString(Constants.CAM_PARAM_FIRMWARE, i);
                entry.WebUI = camString(Constants.CAM_PARAM_WEBUI, i);
                entry.P2PID = camString(Constants.CAM_PARAM_P2P_ID, i);
                Cam_List.Items.Add(entry);
            }
            Cam_List.SelectedIndex = selectedIndex;
        }

        private string camString(string key, int index)
        {
            // Convert.ToString turns a null value into an empty string, so a missing parameter
            // gives an empty cell.
            return Convert.ToString(DataManager.Instance.getCamObjectForKey(key, index));
        }

        private void Search_Btn_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(search_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(search_RunWorkerCompleted);

            // Stays disabled until the search ends, so a second search can't clear DataManager's
            // camera list while the first one fills it.
            Search_Btn.IsEnabled = false;
            worker.RunWorkerAsync();
        }

        private void search_DoWork(object sender, DoWorkEventArgs e)
        {
            // Blocks this worker thread for the whole search while the UI thread stays free.
            NetworkManager.Instance.searchCameras();
        }

        private void search_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread. It
            // is also raised after DoWork threw, so the button comes back after an error too.
            Search_Btn.IsEnabled = true;
            refreshCamList();
        }
        #endregion

        #region Login
        /// <summary>
        /// Runs the action once the camera has accepted a login: the stored one, else the saved one,
        /// else one typed into the Login dialog, which comes back after each rejected try until it
        /// is cancelled.
        /// </summary>
        private void runWithLogin(int index, Action<int> action)
        {
            // Without authentication the action runs at once. Otherwise it runs later from
            // checkLogin's completion handler, or not at all if the dialog is cancelled.
            if (!DataManager.Instance.authRequired(index))
            {
                action(index);
                return;
            }

            string user = DataManager.Instance.getDefaultUsername(index);
            if (user != null)
            {
                // remember is false because this login is already saved. If the camera rejects it,
                // the dialog opens with the failure note.
                checkLogin(index, user, DataManager.Instance.getDefaultPassword(index), false, action);
            }
            else
            {
                showLogin(index, false, action);
            }
        }

        private void showLogin(int index, bool showFailInfo, Action<int> action)
        {
            Login loginDialog = new Login(showFailInfo);
            loginDialog.Owner = this;
            // The chipset entry must hold an ECameraChipset, because the unboxing cast throws on
            // null or on another type.
            loginDialog.setDefaultPassword((Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_CHIPSET, index));
            // ShowDialog returns a bool?, and only an explicit true continues. Cancelling ends the
            // chain, and the action never runs.
            if (loginDialog.ShowDialog() == true)
            {
                // IsChecked is a bool?, so an indeterminate (null) box counts as unchecked.
                checkLogin(index, loginDialog.User_Box.Text, loginDialog.Password_Box.Password, loginDialog.Login_Checkbox.IsChecked == true, action);
            }
        }

        /// <summary>
        /// Checks the credentials on the chipset's check URL in the background. Accepted ones are
        /// stored on the camera, and saved when remember is set.
        /// </summary>
        private void checkLogin(int index, string user, string pwd, bool remember, Action<int> action)
        {
            // Winbond's path is the default, so any chipset other than HiSilicon and NT9852 is
            // checked against it.
            string checkPath = Constants.WINBOND_GET_MISC;
            switch ((Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_CHIPSET, index))
            {
                case Constants.ECameraChipset.HiSilicon: checkPath = Constants.HISILICON_SERVINFO; break;
                case Constants.ECameraChipset.NT9852: checkPath = Constants.NT9852_SERVINFO; break;
            }
            string checkURL = DataManager.Instance.getDefaultCameraURL(index) + checkPath;

            BackgroundWorker worker = new BackgroundWorker();
            // Runs off the UI thread. The lambda captures user, pwd and checkURL, not the dialog's
            // controls.
            worker.DoWork += (sender, e) =>
            {
                // Null stands for a 401, a timeout or an unreachable camera alike, so all three
                // reopen the dialog as a rejected login.
                WebResponse response = NetworkManager.Instance.syncHttpRequest(checkURL, user, pwd, Constants.HTTP_REQUEST_TIMEOUT);
                e.Result = (response != null);
                if (response != null)
                {
                    // Only whether a response came matters; closing it frees the connection.
                    response.Close();
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Runs on the UI thread, where the dialog can be shown. On failure the action is
                // not run.
                if (!(bool)e.Result)
                {
                    showLogin(index, true, action);
                    return;
                }

                // Stored on the camera entry whether or not remember is set; pushUpdate reads
                // these as cam_user and cam_pwd.
                DataManager.Instance.setCamObjectForKey(Constants.CAM_PARAM_USER, user, index);
                DataManager.Instance.setCamObjectForKey(Constants.CAM_PARAM_PWD, pwd, index);
                if (remember)
                {
                    DataManager.Instance.saveDefaultUsername(index, user);
                    DataManager.Instance.saveDefaultPassword(index, pwd);
                }
                // Runs after the values are stored, so the action sees the accepted login.
                action(index);
            };
            worker.RunWorkerAsync();
        }

        private void Delete_Login_Btn_Click(object sender, RoutedEventArgs e)
        {
            // -1 means no row is selected. Row indexes equal DataManager indexes, as
            // refreshCamList builds them.
            if (Cam_List.SelectedIndex >= 0)
            {
                // Only the saved login is removed; the user and password that checkLogin stored on
                // the camera entry stay.
                DataManager.Instance.removeDefaultUsername(Cam_List.SelectedIndex);
                DataManager.Instance.removeDefaultPassword(Cam_List.SelectedIndex);
            }
        }
        #endregion

        #region SD card and update
        private void SDCard_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (Cam_List.SelectedIndex >= 0)
            {
                // The method group is passed as an Action<int> and gets the same index once a
                // login is accepted.
                runWithLogin(Cam_List.SelectedIndex, openSDContent);
            }
        }

        private void openSDContent(int index)
        {
            // Every chipset except NT9852, Winbond included, uses the HiSilicon path.
            string sdPath = Constants.HISILICON_SD_PATH;
            if ((Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_CHIPSET, index) == Constants.ECameraChipset.NT9852)
            {
                sdPath = Constants.NT9852_SD_PATH;
            }

            SDContentWindow sdContentWindow = new SDContentWindow(index, sdPath);
            sdContentWindow.Owner = this;
            // Show, not ShowDialog, so the main window stays usable and several SD windows can be
            // open at once.
            sdContentWindow.Show();
        }

        private void Update_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (Cam_List.SelectedIndex >= 0)
            {
                runWithLogin(Cam_List.SelectedIndex, pushUpdate);
            }
        }

        /// <summary>
        /// Hands the camera's online update to UpdateManager, with each parameter that has a value.
        /// </summary>
        private void pushUpdate(int index)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("cam_id", DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_DEVICE_ID, index));
            values.Add("update_base_url", DataManager.Instance.getDefaultCameraURL(index));
            values.Add("cam_user", DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_USER, index));
            values.Add("cam_pwd", DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_PWD, index));
            values.Add("cam_chipset", DataManager.Instance.getCamObjectForKey(Constants.CAM_PARAM_CHIPSET, index));

            Dictionary<string, string> param = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> value in values)
            {
                // A null value becomes an empty string and is left out, while an ECameraChipset
                // becomes its enum name. Example: a camera with no device ID and no stored user
                // sends only update_base_url and cam_chipset.
                if (!String.IsNullOrEmpty(Convert.ToString(value.Value)))
                {
                    param.Add(value.Key, Convert.ToString(value.Value));
                }
            }

            UpdateManager.Instance.pushUpdate(param);
        }

        /// <summary>
        /// Stores the status on the camera of the process, so its name cell follows the update.
        /// </summary>
        private void UpdateManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            for (int i = 0; i < DataManager.Instance.getNumberOfCams(); i++)
            {
                // A camera without a device ID compares as an empty string. Every camera whose ID
                // matches gets the status.
                if (e.Process.Identifier == camString(Constants.CAM_PARAM_DEVICE_ID, i))
                {
                    DataManager.Instance.setCamObjectForKey("update_status", e.Status, i);
                }
            }
            // Rebuilt on every status change, whether or not a camera matched.
            refreshCamList();

            // On Forbidden, the SetSystem permission alert is shown as well as the stored status.
            if (e.Status == Constants.EUpdateStatus.Forbidden)
            {
                PermissionHelper.showPermissionDeniedAlert(this, PermissionHelper.EUserRights.SetSystem);
            }
        }
        #endregion
    }
}
