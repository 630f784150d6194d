using Windows.Foundation;

namespace PickingManager.Common
{
    /// <summary>
    /// Represents the method that will handle a save state event.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event argument.</param>
    public delegate void SaveStateEventHandler(object sender, SaveStateEventArgs e);
}
