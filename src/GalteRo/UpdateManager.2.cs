namespace GalteRo
{
    /// <summary>
    /// Handler signature for update manager status events.
    /// </summary>
    public delegate void UpdateManagerHandler(object sender, StatusChangedEventArgs e);
}
