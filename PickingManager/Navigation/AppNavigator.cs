namespace PickingManager.Navigation
{
    using PickingManager.Common;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Navigation;

    /// <summary>
    /// Joins the pages of the root Frame to their view models: a page's LoadState activates its DataContext's
    /// INavigable, and its SaveState deactivates it.
    /// </summary>
    public class AppNavigator
    {
        public AppNavigator()
        {
            ((Frame)Window.Current.Content).Navigated += this.OnNavigated;
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            var page = e.Content as BasicPage;
            if (page == null)
            {
                return;
            }

            page.LoadState += (s, args) => (page.DataContext as INavigable)?.Activate(args.NavigationParameter, args.PageState);
            page.SaveState += (s, args) => (page.DataContext as INavigable)?.Deactivate(args.PageState);
        }
    }
}
