namespace PickingManager.Services
{
    using System;

    /// <summary>
    /// Navigates between pages.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigates to a page by its type.
        /// </summary>
        /// <param name="sourcePageType">Type of the target page.</param>
        void Navigate(Type sourcePageType);

        /// <summary>
        /// The parameter becomes NavigationEventArgs.Parameter on the target page.
        /// </summary>
        void Navigate(Type sourcePageType, object parameter);

        /// <summary>
        /// Goes to previous page in the navigation stack.
        /// </summary>
        void GoBack();
    }
}
