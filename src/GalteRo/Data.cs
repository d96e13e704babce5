/*
 * Holds two row types for lists. CamListEntry carries a camera's network and firmware details as
 * plain strings. SDListEntry describes one memory-card entry and notifies bound views when its
 * highlight brush changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace GalteRo
{
    public class CamListEntry
    {
        public string Name { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public string MAC { get; set; }
        public string DHCP { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public string Firmware { get; set; }
        public string WebUI { get; set; }
        public string P2PID { get; set; }
    }

    #region List Entry
    public class SDListEntry : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Mod { get; set; }
        public string Size { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Starts as the system highlight brush. Only HighlightBrush raises a change notification,
        /// so changes to Name, Mod, Size and IsSelected are not pushed to bound views.
        /// </summary>
        private SolidColorBrush highlightBrush = SystemColors.HighlightBrush;
        public SolidColorBrush HighlightBrush
        {
            get { return highlightBrush; }
            set
            {
                highlightBrush = value;
                OnPropertyChanged("HighlightBrush");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
}
