namespace PickingManager.Navigation
{
    using System.Collections.Generic;

    /// <summary>
    /// Allows a view model present whether a page be activated or deactivated. 
    /// </summary>
    public interface INavigable
    {
        /// <summary>
        /// Called when a view is activated.
        /// </summary>
        /// <param name="parameter">The navigation parameter associated to the view being activated.</param>
        /// <param name="state">State dictionary for the view to save any relevant data.</param>
        void Activate(object parameter, Dictionary<string, object> state);

        /// <summary>
        /// Called when a view is deactivated.
        /// </summary>
        /// <param name="state">State dictionary for the view to save any relevant data.</param>
        void Deactivate(Dictionary<string, object> state);
    }
}
