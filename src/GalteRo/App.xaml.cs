using System.Windows;
using GalteRo.Resources.Strings;
using System.Resources;

namespace GalteRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
