/*
 * Downloads media files from a camera's SD card over HTTP, walking a tree of remote paths
 * depth-first and showing progress in a WPF window. Start calls gotoNextNode, which takes the next
 * node from findNextNode; a folder is listed by a background worker whose parser adds child nodes,
 * and a media file is streamed to disk by another worker. Each worker's completion handler calls
 * gotoNextNode again, so requests run one after another as a chain of callbacks. currentNode,
 * loadingError and isCanceled are shared between the UI thread and the workers. Username,
 * Password, DefaultURL and Chipset must be set before Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using GalteRo.Resources.Strings;
using System.Windows.Shell;

namespace GalteRo
{
	/// <summary>
	/// Interaction logic for Download.xaml
	/// </summary>
	public partial class Download : Window
	{
		/// <summary>
		/// Top-level remote paths, one per requested item; folder listings hang below them as child
		/// nodes while the walk proceeds.
		/// </summary>
		private List<TreeNode<String>> downloadRoot = new List<TreeNode<string>>();
		/// <summary>
		/// Set when the window closes; both the walk and the byte-copy loop stop on it.
		/// </summary>
		bool isCanceled = false;
        /// <summary>
        /// Set by either worker when a request returns nothing or throws; checked only after the
        /// whole tree has been walked, where it triggers the retry prompt.
        /// </summary>
        bool loadingError = false; 
        /// <summary>
        /// Full local file path used in single-file mode; every download is written to it.
        /// </summary>
        private String saveFilePath;
        /// <summary>
        /// Local target folder in multi-path mode; remote folder structure is recreated beneath it.
        /// </summary>
        private String rootFolderPath;
		/// <summary>
		/// Node being processed; null before the walk starts and again after findNextNode runs past
		/// the last root.
		/// </summary>
		private TreeNode<String> currentNode = null;

        /// <summary>
        /// Single-file mode: filePath is the remote path and fileLocation is the local file to
        /// write.
        /// </summary>
        public Download(String filePath, String fileLocation)
		{
			// Must run before any named control is touched below.
			InitializeComponent();
            saveFilePath = fileLocation;
			downloadRoot.Add(new TreeNode<String>(filePath));

            // hide unnecessary panels
            Download_Title_Panel.Visibility = Visibility.Collapsed;
            
        }

		/// <summary>
		/// Multi-path mode: each remote path becomes its own root, and location is the local folder
		/// that receives them.
		/// </summary>
		public Download(List<String> rootPaths, String location)
		{
			InitializeComponent();
            rootFolderPath = location;

			// add all paths and check whether any of them is no folder
			bool noChildren = false;
			foreach (var path in rootPaths)
			{
				// A path without a trailing slash is treated as a single file rather than a
				// folder.
				if (!noChildren && !path.EndsWith("/"))
				{
					// path is no folder
					noChildren = true;
				}
				downloadRoot.Add(new TreeNode<String>(path));
			}

			// if any of the requested paths is no folder edit labels
			if (noChildren)
			{
				// With at least one plain file among the roots, the title shows the Menu_File
				// string instead of the XAML default.
				ResourceManager manager = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Strings).Assembly);
				Download_Title_Label.Content = manager.GetString("Menu_File");
			}
		}

		/// <summary>
		/// Credentials passed to every HTTP request made by both workers.
		/// </summary>
		public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Prefix joined directly to each remote path to form the request URL, e.g. a base address
        /// plus "/sd/record001/".
        /// </summary>
        public string DefaultURL { get; set; }
        /// <summary>
        /// Selects the listing parser; any other chipset adds no children, so its folders download
        /// nothing.
        /// </summary>
        public Constants.ECameraChipset Chipset { get; set; }

		/// <summary>
		/// Begins the walk; one call is expected, since each step schedules the next itself.
		/// </summary>
		public void Start()
		{
			gotoNextNode();
		}

		private void gotoNextNode()
		{
			// Stops the callback chain once the window is closing, so no further requests start.
			if (isCanceled)
			{
				return;
			}

			// find next node
			TreeNode<String> node = findNextNode();
			if (node != null)
			{
				String contentPath = node.Value;
				// Trailing slash marks a folder; entries starting with ".." are parent links and
				// go to the skip branch.
				if (contentPath.EndsWith("/") && !contentPath.StartsWith(".."))
				{
					// folder found. Process children ...
					loadNextNodes(contentPath);
				}
				else if (contentPath.EndsWith(".avi") || contentPath.EndsWith(".asf") ||
					contentPath.EndsWith(".mp4") || contentPath.EndsWith(".jpg") ||
					contentPath.EndsWith(".jpeg"))
				{
					// media file found. Download ...
					var components = contentPath.Split('/');
					// The last path segment becomes the subtitle and is used to derive the local
					// folder.
					String fileName = components[components.Length - 1];
					downloadFile(fileName, contentPath);
				}
				else
				{
					// parent link or no media file, continue with the next one
					gotoNextNode();
				}
			}
			else
			{
				ResourceManager manager = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Strings).Assembly);
				// Errors are reported only once the walk ends, so one failure does not stop the
				// remaining items.
				if (loadingError)
				{
					if (MessageBox.Show(this, manager.GetString("Box_Msg_Download_Incomplete"), manager.GetString("Box_Title_Error"),
					MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
					{
						// Retrying restarts the walk on fresh root nodes, so the folder listings are
						// loaded anew and not added twice. Files whose local length already matches
						// the server length are not rewritten.
						downloadRoot = downloadRoot.Select(root => new TreeNode<String>(root.Value)).ToList();
						loadingError = false;
						currentNode = null;
						gotoNextNode();
					}
					else
					{
						Close();
					}
				}
				else
				{
					// download finished
					Download_Status_Panel.Visibility = Visibility.Collapsed;
					Download_Complete_Panel.Visibility = Visibility.Visible;
					// After completion the cancel button just closes the window, so its label
					// changes to OK.
					Download_Btn_Cancel.Content = manager.GetString("Btn_OK");

					// show open path button if any files were downloaded
					if (rootFolderPath != null || saveFilePath != null)
					{
						Download_Btn_Open_Folder.Visibility = Visibility.Visible;
					}
				}
			}
		}

		/// <summary>
		/// Advances currentNode one step in a depth-first, pre-order walk over all roots and their
		/// children, returning null when nothing is left.
		/// </summary>
		private TreeNode<String> findNextNode()
		{
			if (currentNode == null)
			{
				// First call starts at the first root and shows its position, e.g. "1/3".
				currentNode = downloadRoot.ElementAt(0);
				Download_Title_Text.Content = "1/" + downloadRoot.Count;
			}
			else if (currentNode.Children.Count > 0)
			{
				// Descends into a folder whose listing has just been added.
				currentNode = currentNode.Children[0];
			}
			else
			{
				// Climbs until a next sibling or next root is found. Example: roots [A, B], A has
				// children [a1, a2]; after a2 there is no later sibling, so currentNode becomes A,
				// A has no parent, and B is returned with the title "2/2".
				TreeNode<String> childNode = null;
				do
				{
					// levelup ...
					if (currentNode.Parent != null)
					{
						// get next element from parent
						var currentIndex = currentNode.Parent.Children.IndexOf(currentNode);
						if ((currentIndex + 1) < currentNode.Parent.Children.Count)
						{
							childNode = currentNode.Parent.Children[currentIndex + 1];
						}
						else
						{
							// go up further
							currentNode = currentNode.Parent;

							// Reached a root while climbing; continue with the following root, if
							// any.
							if (currentNode.Parent == null)
							{
								var rootIndex = downloadRoot.IndexOf(currentNode);
								if ((rootIndex + 1) < downloadRoot.Count)
								{
									childNode = downloadRoot.ElementAt(rootIndex + 1);
									Download_Title_Text.Content = (rootIndex + 2) + "/" + downloadRoot.Count;
								}
							}
						}
					}
					else
					{
						// root folder
						var rootIndex = downloadRoot.IndexOf(currentNode);
						// A root with no children (a plain file or an empty folder) moves straight
						// on to the next root.
						if ((rootIndex + 1) < downloadRoot.Count)
						{
							childNode = downloadRoot.ElementAt(rootIndex + 1);
							Download_Title_Text.Content = (rootIndex + 2) + "/" + downloadRoot.Count;
						}
					}
				}
				while (childNode == null && currentNode.Parent != null);

				// process next child in parent
				currentNode = childNode;
			}

			// The returned node is also the new currentNode, which the listing parsers rely on
			// when adding children.
			return currentNode;
		}

		/// <summary>
		/// Prepares the UI and the local target path for one media file, then starts a worker that
		/// copies it; the worker's completion handler continues the walk.
		/// </summary>
		private void downloadFile(String fileName, String contentPath)
		{
			Download_SubTitle_Text.Content = fileName;   // subtitle label
			Download_ProgressBar.Value = 0;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            
			try
			{
				BackgroundWorker worker = new BackgroundWorker();
				worker.WorkerSupportsCancellation = false;
				worker.WorkerReportsProgress = true;
				worker.DoWork += new DoWorkEventHandler(downloadFile_DoWork);
				worker.ProgressChanged += new ProgressChangedEventHandler(downloadFile_ProgressChanged);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloadFile_RunWorkerCompleted);

				// A freshly created worker is never busy, so this branch always runs.
				if (!worker.IsBusy)
				{
					String saveFile = null;

					// Single-file mode writes to the fixed file; otherwise the remote path is
					// mapped under the target folder.
					if (saveFilePath != null)
					{
						saveFile = saveFilePath;
					}
					else if (rootFolderPath != null)
					{
						// create folder for the content path
						saveFile = rootFolderPath + getLocalizedSDPath(contentPath).Replace("/", "\\");
						// Rejects mapped paths that climb out of the target folder through ".."
						// segments; the walk simply moves on to the next node.
						if (!isInsideFolder(rootFolderPath, saveFile))
						{
							// entry resolves outside the target folder, continue with the next one
							gotoNextNode();
							return;
						}
						// Removes "\" plus the file name to get the containing folder, which is
						// created before writing.
						var folderPath = saveFile.Replace("\\" + fileName, "");
						ensureDirectoryExists(folderPath);
					}
                    
					// The worker receives the full URL and the local path as a pair.
					worker.RunWorkerAsync(Tuple.Create<String, String>(String.Format("{0}{1}", DefaultURL, contentPath), saveFile));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resolves both paths with GetFullPath and checks that the file lies under the folder. The
		/// folder gets exactly one trailing separator first, so "C:\Out" does not accept
		/// "C:\Outside\x"; an empty folder stands for the root of the current drive. Comparison
		/// ignores case.
		/// </summary>
		private bool isInsideFolder(String folder, String file)
		{
			String separator = Path.DirectorySeparatorChar.ToString();
			String fullFolder = Path.GetFullPath(String.IsNullOrEmpty(folder) ? separator : folder).TrimEnd(Path.DirectorySeparatorChar) + separator;
			return Path.GetFullPath(file).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Creates the folder if missing; failures are ignored, and the later file open then fails
		/// and sets loadingError.
		/// </summary>
		private void ensureDirectoryExists(String dir)
		{
			if (!Directory.Exists(dir))
			{
				try
				{
					Directory.CreateDirectory(dir);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Maps a remote SD path to a local relative path: drops every "/sd", then replaces the
		/// first "record" or "images" folder, with a three-digit suffix if the path contains one,
		/// by a localized folder name. Example: "/sd/images002/b.jpg" becomes "/" +
		/// Folder_Path_Images + "/b.jpg". Null input returns null.
		/// </summary>
		private String getLocalizedSDPath(String path)
		{
			ResourceManager manager = new ResourceManager("GalteRo.Resources.Strings.Strings", typeof(Strings).Assembly);
			if (path != null)
			{
				// remove /sd since it is not shown to the user
				path = path.Replace("/sd", "");

				// find local SD card folder to replace
				String folderRecord = "record";
				String folderImages = "images";
				int replaceLength = 0;

				int replaceIndex = path.IndexOf(folderRecord);
				if (replaceIndex != -1)
				{
					// The digit check looks at the whole path, so "record" followed by three
					// digits anywhere makes the replaced segment nine characters long.
					if (!String.IsNullOrEmpty(RegexExtensions.getMatchedString("record([0-9]{3})", path)))
					{
						// remove /004 also
						replaceLength = folderRecord.Length + 3;
					}
					else
					{
						replaceLength = folderRecord.Length;
					}
					// String.Replace swaps every occurrence of that segment, not just the one at
					// replaceIndex.
					return path.Replace(path.Substring(replaceIndex, replaceLength), manager.GetString("Folder_Path_Recordings"));
				}

				replaceIndex = path.IndexOf(folderImages);
				if (replaceIndex != -1)
				{
					if (!String.IsNullOrEmpty(RegexExtensions.getMatchedString("images([0-9]{3})", path)))
					{
						replaceLength = folderImages.Length + 3;
					}
					else
					{
						replaceLength = folderImages.Length;
					}
					return path.Replace(path.Substring(replaceIndex, replaceLength), manager.GetString("Folder_Path_Images"));
				}

				return path;
			}
			return null;
		}

		#region Download Asynchronous Worker

		/// <summary>
		/// Runs on the worker thread: requests the file and streams it to disk, skipping the copy
		/// when the local file already has the server's length.
		/// </summary>
		private void downloadFile_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker asyncWorker = sender as BackgroundWorker;
			var parameters = (Tuple<String, String>)e.Argument;
			String fileURL = parameters.Item1;
			String filePath = parameters.Item2;

			FileStream destinationFile = null; 
			try
			{
				WebResponse response = NetworkManager.Instance.syncHttpRequest(fileURL, Username, Password, Constants.HTTP_REQUEST_TIMEOUT);

				if (response != null)
				{
					// OpenOrCreate keeps an existing file so its length can be compared before
					// anything is written.
					destinationFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);  // destination

					// Update the progress bar 
					int iBytesReadCount = 0;
					long lFileSize = 0;
					int percent = 0;
					using (Stream responseStream = response.GetResponseStream())
					{
						int bytesRead = 0;
						byte[] buffer = new byte[Constants.RECV_BUFFER_SIZE];       // read 2 KBytes at a time
						// ContentLength is -1 when the server sends no length; such a file never
						// matches the local length, so it is always downloaded again.
						lFileSize = response.ContentLength;
						responseStream.ReadTimeout = Constants.HTTP_REQUEST_TIMEOUT;

						// only download file if size has changed or not same
						if(destinationFile.Length != lFileSize)
						{
							// drop the old content, a longer old file would keep its trailing bytes
							destinationFile.SetLength(0);
							do
							{
								bytesRead = responseStream.Read(buffer, 0, buffer.Length);
								iBytesReadCount += bytesRead;
								// Progress is reported only when the size is known and the whole
								// percentage rises, e.g. 300,000 of 1,200,000 bytes gives 25.
								if (lFileSize > 0)
								{
									int progressPercent = (int)(((double)iBytesReadCount / lFileSize) * 100d);
									if (progressPercent > percent)
									{
										asyncWorker.ReportProgress(progressPercent);
										percent = progressPercent;
									}
								}

								if (bytesRead > 0)      // write only bytes what we have read
								{
									destinationFile.Write(buffer, 0, bytesRead);
								}
							}
							while (bytesRead != 0 && !isCanceled);
						}
						if (destinationFile != null)
						{
							destinationFile.Flush();
							destinationFile.Close();
						}
						responseStream.Close();
						
						// delete file if downloading has been cancelled before it was complete
						if (isCanceled && bytesRead != 0)
						{
							deleteFile(filePath);
						}
					}
				}
				else
				{
					// No response counts as a failure and leaves the file untouched; the walk
					// still continues.
					loadingError = true;
				}
			}
			catch (Exception)
			{
				if (destinationFile != null)
				{
					destinationFile.Close();
				}
				loadingError = true;
			}
		}

		/// <summary>
		/// Runs on the UI thread; the bar takes the percentage directly, while the taskbar expects
		/// a fraction between 0 and 1.
		/// </summary>
		private void downloadFile_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				// set a progression % in the label or in the progress bar
				if (e.ProgressPercentage <= Download_ProgressBar.Maximum)
				{
					Download_ProgressBar.Value = e.ProgressPercentage;
					TaskbarItemInfo.ProgressValue = e.ProgressPercentage / 100d;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs on the UI thread once the copy finishes or fails, keeping the one-request-at-a-time
		/// chain going.
		/// </summary>
		private void downloadFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// update UI on 'work completed' on the main thread
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;

			// download next file
			gotoNextNode();
		}

		private void deleteFile(String path)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception)
			{
			}
		}


		#endregion	// end of asynchronous download methods

		/// <summary>
		/// Starts a worker that lists a remote folder; its completion handler resumes the walk, and
		/// findNextNode then descends into the new children.
		/// </summary>
		private void loadNextNodes(String path)
		{
			try
			{
				BackgroundWorker worker = new BackgroundWorker();
				worker.WorkerSupportsCancellation = false;
				worker.WorkerReportsProgress = false;
				worker.DoWork += new DoWorkEventHandler(loadContent_DoWork);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadContent_RunWorkerCompleted);

				if (!worker.IsBusy)
				{
					worker.RunWorkerAsync(String.Format("{0}{1}", DefaultURL, path));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs on the worker thread: reads the whole listing page as UTF-8 in 256-character
		/// chunks, then parses it for the selected chipset.
		/// </summary>
		private void loadContent_DoWork(object sender, DoWorkEventArgs e)
		{
			String path = e.Argument as String;

			// do synchrone call to camera
			WebResponse response = null;
			try
			{
				response = NetworkManager.Instance.syncHttpRequest(path, Username, Password, Constants.HTTP_REQUEST_TIMEOUT);

				if (response != null)
				{
					var responseStream = response.GetResponseStream();
					responseStream.ReadTimeout = Constants.HTTP_REQUEST_TIMEOUT;

					// response stream
					Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
					StreamReader readStream = new StreamReader(responseStream, encode);
					StringBuilder responseBuilder = new StringBuilder();
					Char[] read = new Char[256];
					int count = readStream.Read(read, 0, 256);
					while (count > 0)
					{
						// append the characters read so far
						responseBuilder.Append(read, 0, count);
						count = readStream.Read(read, 0, 256);
					}
					var response_string = responseBuilder.ToString();

					// parse content data
					switch (Chipset)
					{
						case Constants.ECameraChipset.HiSilicon: parseHisiliconSDContentResp(response_string); break;
						case Constants.ECameraChipset.NT9852: parseNT9852SDContentResp(response_string); break;
					}

					responseStream.Close();
					response.Close();
				}
				else
				{
					loadingError = true;
				}
			}
			catch (Exception)
			{
				if (response != null)
				{
					response.Close();
				}
				loadingError = true;
			}
		}

		private void loadContent_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// download next file
			gotoNextNode();
		}

		private void parseHisiliconSDContentResp(String response)
		{
			// Takes each table row holding a link; the href is used as a full remote path, and
			// ".db" files and entries ending in ".." are dropped.
			var contentMatches = RegexExtensions.getMatchedStrings("(<tr><td><a href=\").*(</td></tr>)", response);
			if (contentMatches != null && contentMatches.Count > 0)
			{
				foreach (var contentMatch in contentMatches)
				{
					// The lookbehind takes the href value but only letters, digits, '-', '.', '_'
					// and '/', so it stops at the first other character.
					var contentPath = RegexExtensions.getMatchedString("(?<=href=\")[A-Za-z0-9-._/]*", contentMatch);
					if (contentPath != null && !contentPath.EndsWith(".db") && !contentPath.EndsWith(".."))
					{
						currentNode.AddChild(contentPath);
					}
				}
			}
		}

		private void parseNT9852SDContentResp(String response)
		{
			// Same extraction for listings whose rows use class "n"; these hrefs are relative and
			// entries starting with ".." are dropped.
			var contentMatches = RegexExtensions.getMatchedStrings("(<td class=\"n\"><a href=\").*(</td></tr>)", response);
			if (contentMatches != null && contentMatches.Count > 0)
			{
				foreach (var contentMatch in contentMatches)
				{
					var contentPath = RegexExtensions.getMatchedString("(?<=href=\")[A-Za-z0-9-._/]*", contentMatch);
					if (contentPath != null && !contentPath.EndsWith(".db") && !contentPath.StartsWith(".."))
					{
						// Example: folder "/sd/record001/" and href "a.mp4" give the child
						// "/sd/record001/a.mp4".
						currentNode.AddChild(currentNode.Value + contentPath);
					}
				}
			}
		}

		/// <summary>
		/// Closing fires Download_Closing, which sets the cancel flag for both the walk and the
		/// copy loop.
		/// </summary>
		private void Download_Btn_Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Download_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			isCanceled = true;
		}

        /// <summary>
        /// Opens the target location: the root folder in multi-path mode, otherwise the folder that
        /// holds the single saved file.
        /// </summary>
        private void Download_Open_Folder_Click(object sender, RoutedEventArgs e)
        {
            if (rootFolderPath != null)
            {
                try
                {
                    Process.Start(rootFolderPath);
                }
                catch (Exception)
                {
                }
            }
            else if (saveFilePath != null)
            {
                // open containing folder of the file
                String[] saveFileComponents = saveFilePath.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                // Removes "\" plus the last path segment, e.g. "C:\Out\a.mp4" becomes "C:\Out".
                String containingFolder = saveFilePath.Replace("\\" + saveFileComponents[saveFileComponents.Length - 1], "");
                try
                {
                    Process.Start(containingFolder);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
