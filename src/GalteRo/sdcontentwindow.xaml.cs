/*
 * Browses a camera's memory card over HTTP for one camera index, showing folders and media files
 * in a list, previewing JPEGs and downloading files. Each listing request runs on a
 * BackgroundWorker. DoWork fetches the page at the default camera URL plus SDPath and parses it by
 * chipset into contentList, and the completion handler on the UI thread either fills SD_List and
 * the title or shows an error. Navigation changes SDPath and reloads; double-click saves one file,
 * and the Download button saves the selected files into a per-camera folder. Camera address,
 * credentials and chipset are read from DataManager by camera index at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Resources;
using GalteRo.Resources.Strings;
using System.Xaml;

namespace GalteRo
{
    public partial class SDContentWindow : Window
    {
        /// <summary>
        /// The parsers fill this during DoWork, and showSDContent reads it after the worker
        /// completes. Each entry maps content_path, and optionally content_date and content_size,
        /// to strings.
        /// </summary>
        private List<Dictionary<string, string>> contentList = new List<Dictionary<string, string>>();
        /// <summary>
        /// Holds the page title from the last parsed listing. It is not reset on reload, so a
        /// response without a title keeps the previous one.
        /// </summary>
        private string contentTitle = "";
        /// <summary>
        /// The remote directory currently shown, relative to the camera URL. "/sd/" is treated as
        /// the root, where going up does nothing and Back stays disabled.
        /// </summary>
        private string SDPath;
        private int camIndex;
        public int CamIndex { get { return camIndex; } }

        #region Recently opened folder
        /// <summary>
        /// Static, so the last folder picked in the newer folder dialog is offered again by every
        /// SDContentWindow for the rest of the process.
        /// </summary>
        private static string recentFolder = "";
        #endregion

        public SDContentWindow(int camIdx, String path)
        {
            InitializeComponent();
            SDPath = path;
            camIndex = camIdx;

            // The title starts as the camera IP and gets the page title appended once a listing
            // loads.
            IPAddress ipAddr = (IPAddress)DataManager.Instance.getCamObjectForKey("cam_ipaddr", camIdx);
            Title = ipAddr.ToString();
            loadSDContent();
        }

        #region Load content
        private void loadSDContent()
        {
            try
            {
                // Clearing before the request means a failed load leaves an empty list rather than
                // the previous folder's entries.
                contentList.Clear();
                SD_List.Items.Clear();
                // Back stays disabled until the completion handler decides whether SDPath is below
                // the root.
                Back_Btn.IsEnabled = false;
                SD_Image_View.Source = new BitmapImage(new Uri("Resources/Images/image_preview.bmp", UriKind.Relative));

                // load content in background
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = false;
                worker.WorkerReportsProgress = false;
                worker.DoWork += new DoWorkEventHandler(loadContent_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadContent_RunWorkerCompleted);

                if (!worker.IsBusy)
                {
                    // Refresh is disabled for the duration of the request and re-enabled in the
                    // completion handler's finally block.
                    Refresh_Btn.IsEnabled = false;
                    // The argument is the full URL (for example the default URL followed by
                    // "/sd/video/") plus the camera index, so DoWork needs no access to SDPath or
                    // camIndex.
                    worker.RunWorkerAsync(Tuple.Create<String, int>(String.Format("{0}{1}", DataManager.Instance.getDefaultCameraURL(camIndex), SDPath), camIndex));
                }
            }
            catch(Exception)
            {}
        }

        /// <summary>
        /// Runs off the UI thread. It performs a blocking authenticated request, reads the whole
        /// body as UTF-8 text and hands it to the parser for the camera's chipset.
        /// </summary>
        private void loadContent_DoWork(object sender, DoWorkEventArgs e)
        {
            Tuple<string, int> parameters = (Tuple<string, int>)e.Argument;
            string requestURL = parameters.Item1;
            int camIdx = parameters.Item2;

            var cam_user = (String)DataManager.Instance.getCamObjectForKey("cam_user", camIdx);
            var cam_pwd = (String)DataManager.Instance.getCamObjectForKey("cam_pwd", camIdx);

            bool error = false;
            WebResponse response = null;

            try
            {
                response = NetworkManager.Instance.syncHttpRequest(requestURL, cam_user, cam_pwd, Constants.HTTP_REQUEST_TIMEOUT);
                if (response != null)
                {
                    System.IO.Stream responseStream = response.GetResponseStream();
                    // Reads use the same timeout as the request, so a stalled body throws and is
                    // reported as a load error.
                    responseStream.ReadTimeout = Constants.HTTP_REQUEST_TIMEOUT;
                    Encoding enc = Encoding.GetEncoding("utf-8");
                    var sr = new StreamReader(responseStream, enc);
                    var strBuilder = new StringBuilder();
                    char[] cBuffer = new char[256];
                    // Reads up to 256 characters at a time until Read returns 0 at end of stream,
                    // appending only the count actually read each time.
                    int charsRead = sr.Read(cBuffer, 0, 256);
                    while (charsRead > 0)
                    {
                        strBuilder.Append(cBuffer, 0, charsRead);
                        charsRead = sr.Read(cBuffer, 0, 256);
                    }
                    String responseText = strBuilder.ToString();
                    
                    var chipset = (Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey("cam_chipset", camIdx);
                    // Chipsets other than these two leave contentList empty, which completes
                    // without error and shows an empty list.
                    if(chipset == Constants.ECameraChipset.HiSilicon)
                    {
                        parseHisiliconSDContentResp(responseText);
                    }
                    else if(chipset == Constants.ECameraChipset.NT9852)
                    {
                        parseNT9852SDContentResp(responseText);
                    }

                    responseStream.Close();
                    response.Close();
                }
                else
                    error = true;
            }
            catch (Exception)
            {
                // Any exception, including one from a parser, becomes the error flag instead of
                // escaping the worker.
                if (response != null)
                    response.Close();
                error = true;
            }
            finally
            {
                // Every path through the try block leaves a Tuple<bool, int> here for the
                // completion handler to unpack.
                e.Result = Tuple.Create<bool, int>(error, camIdx);
            }
        }

        private void loadContent_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork. It shows a localized error box or fills the
            // list, then restores the buttons whatever the outcome.
            Tuple<bool, int> results = (Tuple<bool, int>)e.Result;
            bool error = results.Item1;

            try
            {
                if (error)
                {
                    ResourceManager rm = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Strings).Assembly);
                    MessageBox.Show(this, rm.GetString("Box_Msg_Load_Failed"), rm.GetString("Box_Title_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    showSDContent();
            }
            catch (Exception)
            { }
            finally
            {
                Refresh_Btn.IsEnabled = true;
                // Back is enabled only below the root: at "/sd/video/" it is enabled, while at
                // "/sd/" it stays off.
                if (SDPath.CompareTo("/sd/") != 0)
                    Back_Btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Turns contentList into SDListEntry rows in list order and sets the window title; entries
        /// without content_path are skipped.
        /// </summary>
        private void showSDContent()
        {
            if (contentList.Count > 0)
            {
                foreach (Dictionary<string, string> entry in contentList)
                {
                    String entryPath;
                    if (entry.TryGetValue("content_path", out entryPath))
                    {
                        SDListEntry listEntry = new SDListEntry();
                        // Strips the current folder from the path to get the display name. For
                        // example, "/sd/video/a.mp4" with SDPath "/sd/video/" shows "a.mp4", and
                        // the folder "/sd/video/sub/" shows "sub/".
                        listEntry.Name = entryPath.Replace(SDPath, "");
                        
                        String date;
                        if (entry.TryGetValue("content_date", out date))
                            listEntry.Mod = date;

                        String size;
                        if (entry.TryGetValue("content_size", out size))
                            listEntry.Size = size;

                        SD_List.Items.Add(listEntry);
                    }
                }
            }
            
            IPAddress ipAddr = (IPAddress)DataManager.Instance.getCamObjectForKey("cam_ipaddr", camIndex);
            // With a page title the window reads "IP - title"; otherwise it shows just the IP.
            if (contentTitle != null && contentTitle.Length > 0)
                Title = ipAddr.ToString() + " - " + contentTitle;
            else
                Title = ipAddr.ToString();
        }

        /// <summary>
        /// Parses the listing format whose rows start with &lt;tr&gt;&lt;td&gt;&lt;a href=. It
        /// takes the title from &lt;title&gt; and each entry's path from its href. If no entry is
        /// accepted, the same text is tried as the IN6011 format.
        /// </summary>
        private void parseHisiliconSDContentResp(String response)
        {
            // A null or empty match list skips straight to the fallback check at the end.
            List<String> contentEntries = RegexExtensions.getMatchedStrings("(<tr><td><a href=\").*(</td></tr>)", response);
            if (contentEntries != null && contentEntries.Count > 0)
            {
                String title = RegexExtensions.getMatchedString("(?<=<title>)[A-Za-z0-9-._ /]*", response);
                if (title != null)
                    contentTitle = title;

                foreach (String entry in contentEntries)
                {
                    String entryPath = RegexExtensions.getMatchedString("(?<=href=\")[A-Za-z0-9-._/]*", entry);
                    String entryDate = null;
                    String entrySize = null;

                    // Paths that isValidSDPath rejects, such as other file types, are dropped
                    // without affecting the remaining rows.
                    if (isValidSDPath(entryPath))
                    {
                        // Of the texts following &nbsp; in a row, the first is taken as the date
                        // and the second, if present, as the size.
                        List<String> substrComponents = RegexExtensions.getMatchedStrings("(?<=&nbsp;)[A-Za-z0-9-._: ]{1,}", entry);
                        if (substrComponents != null && substrComponents.Count > 0)
                        {
                            entryDate = substrComponents[0];
                            if (substrComponents.Count > 1)
                                entrySize = substrComponents[1];
                        }

                        // parent dir
                        if (entryPath.EndsWith(".."))
                            entryPath = entryPath.Replace("..", "...");

                        // entry info
                        Dictionary<String, String> info = new Dictionary<string, string>();
                        // A parent link such as "/sd/.." has become "/sd/..." by this point, which
                        // still contains ".." and is therefore handled as the parent entry in the
                        // list.
                        info.Add("content_path", entryPath);
                        if (entryDate != null)
                            info.Add("content_date", entryDate);
                        if (entrySize != null)
                            info.Add("content_size", entrySize);

                        // The first accepted entry stays at index 0 and each later one is inserted
                        // at index 1, so later entries appear in reverse order: rows A, B, C give
                        // A, C, B.
                        if (contentList.Count == 0)
                            contentList.Insert(0, info);
                        else
                            contentList.Insert(1, info);
                    }
                }
            }

            // device with other chipset
            if (contentList.Count == 0)
                parseIN6011SDContentResp(response);
        }

        /// <summary>
        /// Parses a listing with uppercase HREF links in rows that begin with four spaces and end
        /// at &lt;/A&gt;; it sets no title.
        /// </summary>
        private void parseIN6011SDContentResp(String response)
        {
            List<String> contentEntries = RegexExtensions.getMatchedStrings("(    ).*?</A>", response);
            if (contentEntries != null && contentEntries.Count > 0)
            {
                foreach (String entry in contentEntries)
                {
                    String entryPath = RegexExtensions.getMatchedString("(?<=HREF=\")[A-Za-z0-9-._/]*", entry);
                    String entryDate = null;
                    String entrySize = null;

                    if (isValidSDPath(entryPath))
                    { 
                        // The date must look like yyyy-mm-dd hh:mm:ss, and the size must be 1 to 4
                        // digits followed by KB, for example 512KB. A missing match leaves that
                        // key out.
                        entryDate = RegexExtensions.getMatchedString("[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}", entry);
                        entrySize = RegexExtensions.getMatchedString("[0-9]{1,4}KB", entry);

                        Dictionary<String, String> info = new Dictionary<string,string>();
                        info.Add("content_path", entryPath);
                        if (entryDate != null)
                            info.Add("content_date", entryDate);
                        if (entrySize != null)
                            info.Add("content_size", entrySize);

                        // Uses the same ordering as the other parsers: the first entry at index 0
                        // and later ones inserted at index 1.
                        if (contentList.Count == 0)
                            contentList.Insert(0, info);
                        else
                            contentList.Insert(1, info);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the listing format whose name cells have class n, reading the modified time from
        /// the class m cell and the size from the class s cell. An empty result falls back to the
        /// IN6011 format.
        /// </summary>
        private void parseNT9852SDContentResp(String response)
        {
            List<String> contentEntries = RegexExtensions.getMatchedStrings("(<td class=\"n\"><a href=\").*(</td></tr>)", response);
            if (contentEntries != null && contentEntries.Count > 0)
            {
                String title = RegexExtensions.getMatchedString("(?<=<title>)[A-Za-z0-9-._ /]*", response);
                if (title != null)
                    contentTitle = title;

                foreach (String entry in contentEntries)
                {
                    String entryPath = RegexExtensions.getMatchedString("(?<=href=\")[A-Za-z0-9-._/]*", entry);
                    String entryDate = null;
                    String entrySize = null;

                    if (isValidSDPath(entryPath))
                    {
                        entryDate = RegexExtensions.getMatchedString("(?<=<td class=\"m\">)[A-Za-z0-9-._: ]{1,}", entry);
                        // The size takes only uppercase letters, digits, dots and dashes, for
                        // example 1.2M; a lowercase unit ends the match at that point.
                        entrySize = RegexExtensions.getMatchedString("(?<=<td class=\"s\">)[A-Z0-9-.]*", entry);

                        // parent dir
                        if(entryPath.EndsWith("..") )
                            entryPath = entryPath.Replace("..", "...");

                        // entry info
                        Dictionary<String, String> info = new Dictionary<string, string>();
                        info.Add("content_path", entryPath);
                        if (entryDate != null)
                            info.Add("content_date", entryDate);
                        if (entrySize != null)
                            info.Add("content_size", entrySize);

                        // Keeps the first entry first and reverses the rest, as in the HiSilicon
                        // parser.
                        if (contentList.Count == 0)
                            contentList.Insert(0, info);
                        else
                            contentList.Insert(1, info);
                    }
                }
            }

            // device with other chipset
            if (contentList.Count == 0)
                parseIN6011SDContentResp(response);
        }

        /// <summary>
        /// Accepts parent links (ending ".."), folders (ending "/") and .jpg, .jpeg, .avi, .asf and
        /// .mp4 files, and rejects null and every other path. The check is case-sensitive, so
        /// "A.JPG" is rejected.
        /// </summary>
        private bool isValidSDPath(String path)
        {
            if (path != null)
            {
                if (path.EndsWith("..") || path.EndsWith("/") || path.EndsWith(".jpg") || path.EndsWith(".jpeg") || path.EndsWith(".avi") || path.EndsWith(".asf") || path.EndsWith(".mp4"))
                    return true;
            }
            return false;
        }

#endregion

        #region Actions
        /// <summary>
        /// Reloads the current SDPath; the button stays disabled while a load is in progress.
        /// </summary>
        private void Refresh_Btn_Click(object sender, RoutedEventArgs e)
        {
            loadSDContent();
        }

        /// <summary>
        /// On double-click, a parent entry moves SDPath up one level and reloads, and a media file
        /// is saved through a save dialog and a Download window. Anything else is treated as a
        /// subfolder and appended to SDPath.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        { 
            ListViewItem item = sender as ListViewItem;
            SDListEntry entry = item.Content as SDListEntry;

            if (entry.Name.Contains("..")) // parent dir
            {
                if (SDPath.CompareTo("/sd/") != 0)
                {
                    // Drops the last path segment and its slash. For example, "/sd/video/" splits
                    // into sd and video, and removing "video/" (6 characters) from the
                    // 10-character path leaves "/sd/".
                    String[] subPath = SDPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    SDPath = SDPath.Substring(0, SDPath.Length - (subPath[subPath.Length - 1] + "/").Length);
                }
                loadSDContent();
            }
            else if (entry.Name.EndsWith(".avi") || entry.Name.EndsWith(".asf") || entry.Name.EndsWith(".mp4") || entry.Name.EndsWith(".jpg") || entry.Name.EndsWith(".jpeg"))
            {
                String fileExtension = "";
                String fileFilter = "";

                #region Extensions
                if(entry.Name.EndsWith(".avi"))
                {
                    fileFilter = "AVI (*.avi)|*.avi";
                    fileExtension = "avi";
                }
                else if (entry.Name.EndsWith(".jpg") || entry.Name.EndsWith(".jpeg"))
                {
                    // .jpeg files are also offered under the JPEG filter, with jpg as the default
                    // extension.
                    fileFilter = "JPEG (*.jpg)|*.jpg";
                    fileExtension = "jpg";
                }
                else if (entry.Name.EndsWith(".asf"))
                {
                    fileFilter = "ASF (*.asf)|*.asf";
                    fileExtension = "asf";
                }
                else if (entry.Name.EndsWith(".mp4"))
                {
                    fileFilter = "MP4 (*.mp4)|*.mp4";
                    fileExtension = "mp4";
                }
                #endregion
                
                // prompt a save file dialog for video and jpeg files.
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = entry.Name;
                saveFileDialog.DefaultExt = fileExtension;
                saveFileDialog.Filter = fileFilter;

                Nullable<bool> result = saveFileDialog.ShowDialog();
                // Cancelling or closing the dialog leaves the result false or null, and nothing is
                // downloaded.
                if (result.HasValue && result == true)
                {
                    Constants.ECameraChipset chipset = (Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey("cam_chipset", camIndex);
                    String user = (String)DataManager.Instance.getCamObjectForKey("cam_user", camIndex);
                    String passwd = (String)DataManager.Instance.getCamObjectForKey("cam_pwd", camIndex);

                    // For a single-file download, the remote path is SDPath plus the entry name
                    // and the local target is the chosen file; Show is called before Start.
                    Download downloadDialog = new Download(SDPath + entry.Name, saveFileDialog.FileName)
                    {
                        Chipset = chipset,
                        Username = user,
                        Password = passwd,
                        DefaultURL = DataManager.Instance.getDefaultCameraURL(camIndex)
                    };
                    downloadDialog.Show();
                    downloadDialog.Start();
                }
            }
            else
            {// sub dir
                // Folder names keep their trailing slash, for example "sub/", so "/sd/" becomes
                // "/sd/sub/" and stays slash-terminated.
                SDPath = SDPath + entry.Name;
                loadSDContent();
            }
        }

        /// <summary>
        /// Loads a preview on left-button press for .jpg and .jpeg entries only. The file is
        /// fetched on a BackgroundWorker and shown in SD_Image_View when it arrives.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            SDListEntry entry = item.Content as SDListEntry;

            // load JPEG preview
            if (entry.Name.EndsWith(".jpg") || entry.Name.EndsWith(".jpeg"))
            {
                try
                {
                    // load JPEG file in background
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerSupportsCancellation = false;
                    worker.WorkerReportsProgress = false;
                    worker.DoWork += new DoWorkEventHandler(loadImage_DoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadImage_RunWorkerCompleted);

                    if (!worker.IsBusy)
                    {
                        worker.RunWorkerAsync(Tuple.Create<String, int>(String.Format("{0}{1}", DataManager.Instance.getDefaultCameraURL(camIndex), (SDPath + entry.Name)), camIndex));
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Fetches the image with a 20000 ms timeout and returns the open response stream as the
        /// result. Failures leave e.Result null, so the preview does not change.
        /// </summary>
        private void loadImage_DoWork(object sender, DoWorkEventArgs e)
        {
            Tuple<string, int> parameters = (Tuple<string, int>)e.Argument;
            string requestURL = parameters.Item1;
            int camIdx = parameters.Item2;

            var cam_user = (String)DataManager.Instance.getCamObjectForKey("cam_user", camIdx);
            var cam_pwd = (String)DataManager.Instance.getCamObjectForKey("cam_pwd", camIdx);

            e.Result = null;

            try
            {
                WebResponse response = NetworkManager.Instance.syncHttpRequest(requestURL, cam_user, cam_pwd, 20000);
                if (response != null)
                    e.Result = response.GetResponseStream();
            }
            catch(Exception)
            {}
        }

        private void loadImage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null && e.Result is Stream)
            {
                System.IO.Stream stream = e.Result as Stream;
                try
                {
                    // stream to bitmap
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad makes EndInit decode the whole stream into memory, which allows the
                    // stream to be closed in finally right afterwards.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();

                    SD_Image_View.Source = image;
                }
                catch(Exception)
                {}
                finally
                {
                    // closing the response stream releases the connection
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Mirrors the list selection into each entry's IsSelected and swaps highlight brushes on
        /// NT versions below 6. It enables Download unless nothing, or only the parent entry, is
        /// selected.
        /// </summary>
        private void SD_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OperatingSystem os = Environment.OSVersion;
            foreach (SDListEntry newEntry in e.AddedItems)
            {
                newEntry.IsSelected = true;
                // The black highlight applies only when the OS major version is below 6; on newer
                // systems HighlightBrush is left untouched.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major < 6) // Windows XP and before
                    newEntry.HighlightBrush = new SolidColorBrush(Colors.Black);
            }

            foreach (SDListEntry oldEntry in e.RemovedItems)
            {
                oldEntry.IsSelected = false;
                if (os.Platform == PlatformID.Win32NT && os.Version.Major < 6) // Windows XP and before
                    oldEntry.HighlightBrush = SystemColors.HighlightBrush;
            }

            if (SD_List.SelectedItems.Count > 0)
            {
                // A lone selected parent entry disables Download. The parent plus one file enables
                // it, because Download_Btn_Click skips the parent.
                if (SD_List.SelectedItems.Count == 1 && (SD_List.SelectedItems[0] as SDListEntry).Name.Contains(".."))
                    Download_Btn.IsEnabled = false;
                else
                    Download_Btn.IsEnabled = true;
            }
            else
                Download_Btn.IsEnabled = false;
        }

        /// <summary>
        /// Makes the parent entry's checkbox act as select-all: checking it selects each item whose
        /// name is not exactly "..", and unchecking deselects them. Checkboxes of other entries do
        /// nothing here.
        /// </summary>
        private void ItemCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (checkbox.DataContext != null && checkbox.DataContext is SDListEntry && (checkbox.DataContext as SDListEntry).Name.Contains(".."))
            {
                foreach (SDListEntry item in SD_List.Items)
                {
                    if (item.Name.CompareTo("..") != 0)
                    {
                        // Only items whose state differs are touched, so already-selected items
                        // are not added twice.
                        if (!item.IsSelected && checkbox.IsChecked.Value)
                            SD_List.SelectedItems.Add(item);
                        else if (item.IsSelected && !checkbox.IsChecked.Value)
                            SD_List.SelectedItems.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads every selected non-parent entry into a folder the user picks. It uses the
        /// Windows Forms folder browser on NT versions below 6 and the CommonOpenFileDialog folder
        /// picker otherwise.
        /// </summary>
        private void Download_Btn_Click(object sender, RoutedEventArgs e)
        {
            List<String> downloadItems = new List<String>();
            foreach (SDListEntry entry in SD_List.SelectedItems)
            {
                // Entries with a null name or containing ".." are left out; the rest become full
                // remote paths such as "/sd/video/a.mp4".
                if (entry.Name != null && !entry.Name.Contains("..")) // skip parent dir item
                    downloadItems.Add(SDPath + entry.Name);
            }

            bool shouldDownload = false;
            String downloadFolder = null;

            // prompt folder browser dialog
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32NT && os.Version.Major < 6) // Windows XP and before
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    downloadFolder = folderBrowserDialog.SelectedPath;
                    shouldDownload = true;
                }
            }
            else
            {
                CommonOpenFileDialog folderBrowserDialog = new CommonOpenFileDialog();
                folderBrowserDialog.IsFolderPicker = true;

                // open recently opened folder
                if (recentFolder.Length > 0)
                    folderBrowserDialog.InitialDirectory = recentFolder;

                // Only a confirmed pick updates recentFolder; the older dialog path never reads or
                // writes it.
                if (folderBrowserDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    downloadFolder = folderBrowserDialog.FileName;
                    recentFolder = downloadFolder;
                    shouldDownload = true;
                }
            }

            if (shouldDownload)
            {
                Constants.ECameraChipset chipset = (Constants.ECameraChipset)DataManager.Instance.getCamObjectForKey("cam_chipset", camIndex);
                IPAddress ip = (IPAddress)DataManager.Instance.getCamObjectForKey("cam_ipaddr", camIndex);
                String name = (String)DataManager.Instance.getCamObjectForKey("cam_name", camIndex);
                String user = (String)DataManager.Instance.getCamObjectForKey("cam_user", camIndex);
                String passwd = (String)DataManager.Instance.getCamObjectForKey("cam_pwd", camIndex);

                // Files go into a subfolder of the picked folder, named after the camera and its
                // IP with dots turned into dashes. For example, the name cam1 gives
                // "<folder>\cam1_" followed by the dashed IP.
                Download downloadDialog = new Download(downloadItems, downloadFolder + "\\" + name + "_" + ip.ToString().Replace(".", "-"))
                {
                    Chipset = chipset,
                    Username = user,
                    Password = passwd,
                    DefaultURL = DataManager.Instance.getDefaultCameraURL(camIndex)
                };
                downloadDialog.Show();
                downloadDialog.Start();
            }
        }

        /// <summary>
        /// Takes the same one-level-up step as double-clicking the parent entry, then reloads; at
        /// "/sd/" it only reloads.
        /// </summary>
        private void Back_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (SDPath.CompareTo("/sd/") != 0)
            {
                String[] subPath = SDPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                SDPath = SDPath.Substring(0, SDPath.Length - (subPath[subPath.Length - 1] + "/").Length);
            }
            loadSDContent();
        }
        #endregion
    }
}
