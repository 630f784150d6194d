/*
 * Code-behind for the orders view: it takes BasicPage's navigation, state and refresh handling,
 * and its constructor only builds the XAML-declared element tree.
 */
using PickingManager.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Navigation;

// The Basic Page item template is documented at http://go.microsoft.com/fwlink/?LinkId=234237

namespace PickingManager.Views
{
    public sealed partial class OrdersPage : BasicPage
    {
        public OrdersPage()
        {
            this.InitializeComponent();
        }
    }
}
