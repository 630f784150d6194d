using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Navigation;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace PickingManager.Common
{
    /// <summary>
    /// Typical implementation of Page that provides several important conveniences:
    /// <list type="bullet">
    /// <item>
    /// <description>Application view state to visual state mapping</description>
    /// </item>
    /// <item>
    /// <description>GoBack, GoForward, and GoHome event handlers</description>
    /// </item>
    /// <item>
    /// <description>Mouse and keyboard shortcuts for navigation</description>
    /// </item>
    /// <item>
    /// <description>
    /// State management for navigation and process lifetime management
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// A default view model
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    [Windows.Foundation.Metadata.WebHostHidden]
    public partial class BasicPage : Page, INotifyPropertyChanged
    {
        private NavigationHelper navigationHelper;
        private ObservableCollection<object> items;

        /// <summary>
        /// Public delegate fields, not events: any subscriber can overwrite the whole list with a
        /// plain assignment.
        /// </summary>
        public LoadStateEventHandler LoadState;

        public SaveStateEventHandler SaveState;

        public BasicPage()
        {
            // Loaded fires after the page is in the visual tree, so Frame and PageParameters can
            // be read there.
            this.Loaded += this.BasicPage_Loaded;
        }

        /// <summary>
        /// Gets a collection that can be bound for identifying available commands along with their
        /// labels and corresponding handlers.
        /// </summary>
        public ObservableCollection<object> Items
        {
            get
            {
                // Created lazily on first read, so a binding never gets null.
                if (this.items == null)
                {
                    this.items = new ObservableCollection<object>();
                }

                return this.items;
            }
        }

        /// <summary>
        /// Editing control binding
        /// </summary>
        public ICommand RefreshButtonCommand
        {
            get
            {
                // Created once and cached so every binding shares the same command instance.
                return refreshButtonCommand ?? (refreshButtonCommand = new RelayCommand(
                        () => Refresh()));
            }
        }
        private RelayCommand refreshButtonCommand;

        /// <summary>
        /// Loads the page's state again as an arrival does, so its view model is activated again with the last
        /// navigation parameter.
        /// </summary>
        private void Refresh()
        {
            this.NavigationHelper.Refresh();
        }

        /// <summary>
        /// Gets an implementation of <see cref="NavigationHelper"/> designed to be
        /// used as a trivial view model. This is obsoleted in this template, and developers
        /// should create strongly-typed view models.
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get
            {
                // The helper is created on first access, and its handlers are attached only then,
                // so each LoadState or SaveState is forwarded once.
                if (this.navigationHelper == null)
                {
                    this.navigationHelper = new NavigationHelper(this);
                    this.navigationHelper.LoadState += this.NavigationHelper_LoadState;
                    this.navigationHelper.SaveState += this.NavigationHelper_SaveState;
                }

                return this.navigationHelper;
            }
        }

        /// <summary>
        /// Retrieves the key used to retrieve and persist view state in association with navigation,
        /// if one was specified.
        /// </summary>
        protected string ViewStateKey
        {
            get
            {
                //
                // Look for the view state registration among the parameter values
                //
                IEnumerable<KeyValuePair<string, object>> registration =
                    from parameter in this.PageParameters
                    where parameter.Key == this.GetType().FullName &&
                        object.ReferenceEquals(parameter.Value, this)
                    select parameter;

                if (registration.Any())
                {
                    // Only the first match counts when several back-stack entries qualify.
                    return registration.First().Key;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parameters associated with the current page - both explicitly via <see
        /// cref="Frame.Navigate(Type, Object)"/> and implicitly via the type of the page being
        /// navigated to.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, object>> PageParameters
        {
            get
            {
                // Until the page is placed in a Frame there is nothing to search, so callers must
                // handle null as well as empty.
                if (this.Frame == null)
                {
                    return null;
                }

                // Only back-stack entries of this page's own type are returned, keyed by its full
                // type name, e.g. two earlier visits give two pairs.
                return from entry in this.Frame.BackStack
                       where entry.SourcePageType == this.GetType()
                       select new KeyValuePair<string, object>(entry.SourcePageType.FullName, entry.Parameter);
            }
        }

        /// <summary>
        /// Invoked when this page is about to be displayed in a Frame.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.  The Parameter
        /// property is typically used to configure the page.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The helper runs before the base class so saved state is restored before the base
            // navigation logic proceeds.
            this.NavigationHelper.OnNavigatedTo(e);
            base.OnNavigatedTo(e);

        }

        /// <summary>
        /// Invoked when the application is being suspended.  Without knowing whether the application
        /// will be terminated or resumed with the contents of memory still intact, the method is used
        /// to save user-specified state that is persisted with LoadState() and used to restore that
        /// state.
        /// </summary>
        /// <param name="e">Event data that provides deferral notice.</param>
        public void OnSuspending(ISuspendingOperation e)
        {
            // Saves page state through the helper on suspend, so it can be restored if the process
            // is ended.
            this.NavigationHelper.OnSuspending(e);
        }

        private void BasicPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The property is read twice and rebuilds its query each time; both paths simply
            // return.
            if ((this.PageParameters == null) || this.PageParameters.Any())
            {
                return;
            }
        }

        private void NavigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            // The field is checked for null first because an unassigned delegate cannot be
            // invoked.
            if (this.LoadState != null)
            {
                this.LoadState(sender, e);
            }
        }

        private void NavigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
            if (this.SaveState != null)
            {
                this.SaveState(sender, e);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the property changed.
        /// </summary>
        /// <param name="funcProperty">Function.</param>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> funcProperty)
        {
            // Only a member access such as () => Name works; any other body makes the cast give
            // null and throws NullReferenceException.
            var propertyName = (funcProperty.Body as System.Linq.Expressions.MemberExpression).Member.Name;
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Notify the property changed.
        /// </summary>
        /// <param name="propertyName">Name of property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Checks for subscribers so an unobserved page does not throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
