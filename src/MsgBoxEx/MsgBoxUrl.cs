using System;
using System.Windows.Media;

namespace MsgBoxEx
{
	/// <summary>
	/// Class to use url area in message box
	/// </summary>
	public class MsgBoxUrl
	{
		/// <summary>
		/// Color is a struct, so each instance copies the default at construction time. Later
		/// changes to the default do not reach existing URLs.
		/// </summary>
		public MsgBoxUrl()
		{
			Foreground = MessageBoxEx.DefaultUrlForegroundColor;
		}

		/// <summary>
		/// Url to show
		/// </summary>
		public Uri URL { get; set; }
		/// <summary>
		/// Display name of the url
		/// </summary>
		public string DisplayName { get; set; }
		/// <summary>
		/// Foregroundcolor of the url
		/// </summary>
		public Color Foreground { get; set; }
	}
}
