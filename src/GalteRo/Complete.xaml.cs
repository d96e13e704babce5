/*
 * Dialog window that shows the system information icon and either closes or opens the folder path
 * passed to its constructor.
 */
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace GalteRo {
  /// <summary>
  /// Interaction logic for Complete.xaml
  /// </summary>
  public partial class Complete : Window {
    string folderPath;

    public Complete(string path) {
      InitializeComponent();
      folderPath = path;

      try {
        // Converts the system Information icon handle into a WPF bitmap; any failure is swallowed,
        // leaving the image empty.
        System.Windows.Media.Imaging.BitmapSource IconSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        Icon_Image.Source = IconSource;
      } catch (System.Exception) {

      }
    }


    // Eventhandler
    private void OK_Button_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }
    private void Open_Button_Click(object sender, RoutedEventArgs e) {
      // A null path does nothing; Process.Start hands the path to the shell, ignoring errors.
      if (folderPath != null) {
        try {
          System.Diagnostics.Process.Start(folderPath);
        } catch (System.Exception) {

        }
      }
    }

  }
}
