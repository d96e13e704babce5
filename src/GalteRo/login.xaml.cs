/*
 * Shows a modal login window whose outcome is reported through DialogResult: OK sets true and
 * Cancel sets false, and both close the window. Callers can request a failed-attempt message and
 * prefill a chipset-specific default password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using System.Resources;
using GalteRo.Resources.Strings;

namespace GalteRo
{
    public partial class Login : Window
    {
        public Login(bool showFailInfo)
        {
            InitializeComponent();
            User_Box.Focus();
            if(showFailInfo)
            {
                ResourceManager rm = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Strings).Assembly);
                // The message joins two localized strings with a period and a line break.
                Login_Label.Content = rm.GetString("Box_Msg_Invalid_Userdata") + "." + Environment.NewLine + rm.GetString("Box_Msg_Try_Again");
            }
        }

        public void setDefaultPassword(Constants.ECameraChipset chipset)
        {
            // For any other chipset the password box is left unchanged.
            if (chipset == Constants.ECameraChipset.HiSilicon || chipset == Constants.ECameraChipset.NT9852)
            {
                Password_Box.Password = "melvara";
            }
        }

        #region Actions
        private void OK_Btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
