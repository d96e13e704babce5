using System;
using GalteRo.Properties;

namespace GalteRo.Tests
{
    /// <summary>
    /// Base of the tests that change the user settings: puts them back as they were.
    /// </summary>
    public abstract class SettingsGuard : IDisposable
    {
        private readonly string selectedInterface = Settings.Default.SelectedInterface;
        private readonly string usernames = Settings.Default.Usernames;
        private readonly string passwords = Settings.Default.Passwords;

        public void Dispose()
        {
            Settings.Default.SelectedInterface = selectedInterface;
            Settings.Default.Usernames = usernames;
            Settings.Default.Passwords = passwords;
            Settings.Default.Save();
        }
    }
}
