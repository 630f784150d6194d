/*
 * Starts the manager app. The first launch initializes MVVM Light's DispatcherHelper, sets a new
 * Frame as the window content and navigates it to OrdersPage with the launch arguments. Later
 * launches reuse the frame and the page it already shows, and suspension reaches the page only
 * through BasicPage.OnSuspending.
 */
using GalaSoft.MvvmLight.Threading;
using PickingManager.Common;
using PickingManager.Views;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PickingManager
{
    /// <summary>
    /// The manager's application: its root Frame shows the orders page.
    /// </summary>
    public sealed partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
            this.Suspending += this.OnSuspending;
        }

        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            DispatcherHelper.Initialize();
            var rootFrame = Window.Current.Content as Frame;
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                Window.Current.Content = rootFrame;
            }

            // A frame that already shows a page is not navigated again, so a relaunch keeps the
            // current page.
            if (rootFrame.Content == null)
            {
                rootFrame.Navigate(typeof(OrdersPage), e.Arguments);
            }

            Window.Current.Activate();
        }

        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // A page that is not a BasicPage gets no OnSuspending call.
            var page = (Window.Current.Content as Frame)?.Content as BasicPage;
            page?.OnSuspending(e.SuspendingOperation);
        }
    }
}
