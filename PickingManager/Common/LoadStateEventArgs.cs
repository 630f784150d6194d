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

namespace PickingManager.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event data for the LoadState event.
    /// </summary>
    public class LoadStateEventArgs : EventArgs
    {
        public LoadStateEventArgs(object navigationParameter, Dictionary<string, object> pageState)
        {
            this.NavigationParameter = navigationParameter;
            this.PageState = pageState;
        }

        /// <summary>
        /// The parameter passed to Frame.Navigate when this page was reached.
        /// </summary>
        public object NavigationParameter { get; private set; }

        /// <summary>
        /// The page's state, as SaveState left it.
        /// </summary>
        public Dictionary<string, object> PageState { get; private set; }
    }
}
