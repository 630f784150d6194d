namespace PickingManager.Services
{
    using System.Runtime.CompilerServices;
    using Windows.Storage;

    /// <summary>
    /// Saves user settings.
    /// </summary>
    /// <seealso cref="PickingManager.Services.ISettingsService" />
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Last searched item.
        /// </summary>
        /// <value>The last search.</value>
        public string LastSearch
        {
            get
            {
                // The key comes from CallerMemberName, so the stored key equals the property name;
                // renaming the property orphans stored values.
                return GetProperty<string>();
            }

            set
            {
                SetProperty(value);
            }
        }

        /// <summary>
        /// Gets a user setting value.
        /// </summary>
        /// <typeparam name="T">Type of the setting.</typeparam>
        /// <param name="key">The key.</param>
        /// <returns>Value of the setting.</returns>
        private static T GetProperty<T>([CallerMemberName] string key = null)
        {
            ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;
            // The direct cast works for string when the key is missing because the lookup yields
            // null; a value type T with a missing key would throw.
            return (T)settings.Values[key];
        }

        /// <summary>
        /// Sets a user setting.
        /// </summary>
        /// <typeparam name="T">Type of the setting.</typeparam>
        /// <param name="value">Value of the setting.</param>
        /// <param name="key">Key for the setting.</param>
        private static void SetProperty<T>(T value, [CallerMemberName] string key = null)
        {
            ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;
            // Values must be types the local settings store accepts; a null value stores nothing
            // under that key.
            settings.Values[key] = value;
        }
    }
}
