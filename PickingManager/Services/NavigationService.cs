namespace PickingManager.Services
{

    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;

    /// <summary>
    /// Navigates pages given its type.
    /// </summary>
    /// <seealso cref="PickingManager.Services.INavigationService" />
	public class NavigationService : INavigationService
	{
        /// <summary>
        /// Navigates to a specified page using its type.
        /// </summary>
        /// <param name="sourcePageType">Type of the page.</param>
        public void Navigate(System.Type sourcePageType)
        {
            // The Frame is found through the current window's root content; if that root is not a
            // Frame the call silently does nothing.
            Frame frame = Window.Current.Content as Frame;
            if (frame != null)
            {
                // Navigates without a parameter, so the target page receives null in
                // NavigationEventArgs.Parameter.
                frame.Navigate(sourcePageType);
            }
        }

        /// <summary>
        /// Navigates to a specified page using its type and a navigation parameter.
        /// </summary>
        /// <param name="sourcePageType">Type of the page.</param>
        /// <param name="parameter">Navigation parameter of the Target Page: NavigationEventArgs.Parameter</param>
        public void Navigate(System.Type sourcePageType, object parameter)
        {
            Frame frame = Window.Current.Content as Frame;
            if (frame != null)
            {
                // The parameter reaches the target page as NavigationEventArgs.Parameter.
                frame.Navigate(sourcePageType, parameter);
            }
        }

	    /// <summary>
	    /// Goes to the last page in the navigation stack.
	    /// </summary>
		public void GoBack()
		{
			Frame frame = Window.Current.Content as Frame;
			if (frame != null)
			{
				// Not guarded by CanGoBack, so an empty back stack throws.
				frame.GoBack();
			}
		}



    }
}
