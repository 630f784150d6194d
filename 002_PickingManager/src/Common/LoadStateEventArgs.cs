namespace PickingManager.Common
{
    /// <summary>
    /// Represents the method that is used to provide the data required to load a page.
    /// </summary>
    /// <param name="sender">The source of the event; typically <see cref="NavigationHelper"/>.</param>
    /// <param name="e">Event data for the event; used as input when navigating to this
    /// page.</param>
    public delegate void LoadStateEventHandler(object sender, LoadStateEventArgs e);
}
