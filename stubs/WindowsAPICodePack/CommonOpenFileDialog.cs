// Replacement for the Windows API Code Pack's folder dialog, which no package registry here
// serves. It holds only the members GalteRo calls and hands the folder pick on to
// System.Windows.Forms.FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Outcome of a dialog.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Folder picker shown through the Windows Forms folder browser.
    /// </summary>
    public class CommonOpenFileDialog
    {
        /// <summary>
        /// The folder browser only picks folders, so this is kept for the callers alone.
        /// </summary>
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = InitialDirectory;
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    FileName = folderBrowserDialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            return CommonFileDialogResult.Cancel;
        }
    }
}
