using System.Windows.Media;

namespace MsgBoxEx
{
    /// <summary>
    /// Message box settings shared by all boxes.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Foreground colour that every new MsgBoxUrl starts with.
        /// </summary>
        public static Color DefaultUrlForegroundColor = Colors.Blue;
    }
}
