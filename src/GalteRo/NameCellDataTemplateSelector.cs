/*
 * Chooses which template a camera list's name cell shows, from the update state stored for that
 * camera. For each CamListEntry it reads an update status enum and an update-available string from
 * DataManager, keyed by the entry's MAC. It then maps them in priority order to Info, Error,
 * Progress, Update or the Action fallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalteRo
{
    public class NameCellDataTemplateSelector : DataTemplateSelector
    {

        public DataTemplate ActionTemplate
        {
            get; set;
        }
        public DataTemplate UpdateTemplate
        {
            get; set;
        }
        public DataTemplate InfoTemplate
        {
            get; set;
        }
        public DataTemplate ErrorTemplate
        {
            get; set;
        }
        public DataTemplate ProgressTemplate
        {
            get; set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item != null) && (item is CamListEntry))
            {
                CamListEntry entry = (item as CamListEntry);

                   
                object objUpdateStatus = DataManager.Instance.getCamObjectForKey("update_status", entry.MAC);
                string updateAvailable = (string)DataManager.Instance.getCamObjectForKey("update_available", entry.MAC);

                // Stays None when no status is stored for this MAC or the stored object is not an
                // EUpdateStatus.
                Constants.EUpdateStatus updateStatus = Constants.EUpdateStatus.None;

                if ((objUpdateStatus != null) && (objUpdateStatus is Constants.EUpdateStatus))
                {
                    updateStatus = (Constants.EUpdateStatus)objUpdateStatus;
                }

                // Checked first, so Success or an available value of "2" shows Info even when a
                // later branch would also match.
                if ((updateStatus == Constants.EUpdateStatus.Success) ||
                    ((updateAvailable != null) && (updateAvailable.CompareTo("2") == 0)))
                {
                    return InfoTemplate;
                }
                else if ( (updateStatus == Constants.EUpdateStatus.DownloadError) ||
                        (updateStatus == Constants.EUpdateStatus.PrepareError) ||
                        (updateStatus == Constants.EUpdateStatus.InstallError) ||
                        (updateStatus == Constants.EUpdateStatus.Forbidden))
                {
                    return ErrorTemplate;
                }
                else if (updateStatus != Constants.EUpdateStatus.None)
                {
                    // Any other non-None status, such as Preparing, Installing or Downloading,
                    // counts as in progress.
                    return ProgressTemplate;
                }
                else if ((updateAvailable != null) && (updateAvailable.CompareTo("1") == 0))
                {
                    // Reached only with status None, so an available value of "1" shows Update
                    // only when no update is running or has failed.
                    return UpdateTemplate;
                }
            }

            // Also returned for null items and items that are not CamListEntry.
            return ActionTemplate;
        }
    }
}
