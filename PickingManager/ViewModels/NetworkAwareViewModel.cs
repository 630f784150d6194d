/*
 * Base view model that keeps IsOnline in step with Internet availability and lets subclasses react
 * through an overridable hook.
 */
using PickingManager.Services;

namespace PickingManager.ViewModels
{
    using GalaSoft.MvvmLight.Threading;
    using PickingManager.Models;

    public abstract class NetworkAwareViewModel : WaitableViewModel
    {
        private bool isOnline;

        public bool IsOnline
        {
            get { return isOnline; }
            set
            {
                // The hook runs only when Set reports an actual change.
                if (Set(ref isOnline, value, true))
                    this.OnNetworkAvailabilityChanged(isOnline);
            }
        }

        protected virtual void OnNetworkAvailabilityChanged(bool isOnline)
        {
        }

        public NetworkAwareViewModel()
        {
            // Assigning the field directly raises no notification and skips the hook.
            this.isOnline = Network.IsConnected;
            Network.InternetConnectionChanged += (s, e) =>
            {
                // The status event may arrive off the UI thread, so the update is dispatched to
                // it.
                DispatcherHelper.CheckBeginInvokeOnUI(() => IsOnline = e.IsConnected);
            };
        }
    }
}
