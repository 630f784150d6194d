using System.Collections.Generic;
using Windows.ApplicationModel;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PickingManager.Common
{
    /// <summary>
    /// Turns a page's arrival into LoadState and the application's suspension into SaveState, both with the
    /// page's state.
    /// </summary>
    public class NavigationHelper
    {
        private readonly Dictionary<string, object> pageState = new Dictionary<string, object>();
        private object navigationParameter;

        /// <summary>
        /// One helper serves one page, so the state it keeps is that page's.
        /// </summary>
        public NavigationHelper(Page page)
        {
        }

        public event LoadStateEventHandler LoadState;

        public event SaveStateEventHandler SaveState;

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationParameter = e.Parameter;
            this.Refresh();
        }

        /// <summary>
        /// Raises LoadState again with the last navigation parameter.
        /// </summary>
        public void Refresh()
        {
            this.LoadState?.Invoke(this, new LoadStateEventArgs(this.navigationParameter, this.pageState));
        }

        public void OnSuspending(ISuspendingOperation e)
        {
            this.SaveState?.Invoke(this, new SaveStateEventArgs(this.pageState));
        }
    }
}
