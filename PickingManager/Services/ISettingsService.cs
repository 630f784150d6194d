namespace PickingManager.Services
{
    /// <summary>
    /// Saves user settings.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Last searched item.
        /// </summary>
        /// <value>The last search.</value>
        string LastSearch { get; set; }

    }
}
