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

namespace PickingManager.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event data for the SaveState event.
    /// </summary>
    public class SaveStateEventArgs : EventArgs
    {
        public SaveStateEventArgs(Dictionary<string, object> pageState)
        {
            this.PageState = pageState;
        }

        /// <summary>
        /// The dictionary the page's state is saved into.
        /// </summary>
        public Dictionary<string, object> PageState { get; private set; }
    }
}
