using System;

namespace PickingManager.Services
{
    /// <summary>
    /// The navigation service.
    /// </summary>
    public class NavigationService : INavigationService
    {
        #region INavigationService

        /// <summary>
        /// Navigates to specific page.
        /// </summary>
        /// <param name="sourcePageType">The source page type.</param>
        public void Navigate(Type sourcePageType)
        {
            ((Windows.UI.Xaml.Controls.Frame)Windows.UI.Xaml.Window.Current.Content).Navigate(sourcePageType);
        }

        /// <summary>
        /// Navigates to specific page.
        /// </summary>
        /// <param name="sourcePageType">The source page type.</param>
        /// <param name="parameter">The parameter passed to the page.</param>
        public void Navigate(Type sourcePageType, object parameter)
        {
            ((Windows.UI.Xaml.Controls.Frame)Windows.UI.Xaml.Window.Current.Content).Navigate(sourcePageType, parameter);
        }

        /// <summary>
        /// Goes back to the previous page.
        /// </summary>
        public void GoBack()
        {
            ((Windows.UI.Xaml.Controls.Frame)Windows.UI.Xaml.Window.Current.Content).GoBack();
        }

        #endregion INavigationService
    }
}
