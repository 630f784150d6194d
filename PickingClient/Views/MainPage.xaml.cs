using PickingManager.Common;

// The Blank Page item template is documented at http://go.microsoft.com/fwlink/?LinkId=234238

namespace PickingClient.Views
{
    /// <summary>
    /// An empty page that can be used on its own or navigated to within a Frame.
    /// </summary>
    public sealed partial class MainPage : BasicPage
    {
        public MainPage()
        {
            InitializeComponent();
            // Required keeps this page instance when navigating back, so it is not rebuilt.
            NavigationCacheMode = Windows.UI.Xaml.Navigation.NavigationCacheMode.Required;
        }
    }
}
