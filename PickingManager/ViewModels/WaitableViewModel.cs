/*
 * Adds a notifying busy flag that subclasses can react to by overriding a hook.
 */
using GalaSoft.MvvmLight;

namespace PickingManager.ViewModels
{
    public class WaitableViewModel : ViewModelBase
    {
        public virtual bool IsBusy
        {
            get { return isBusy; }
            // Set returns true only on an actual change, so OnIsBusyChanged skips repeated
            // assignments; true also broadcasts the change.
            set { if (Set(ref isBusy, value, true)) OnIsBusyChanged(); }
        }
        private bool isBusy = false;

        protected virtual void OnIsBusyChanged() { }
    }
}
