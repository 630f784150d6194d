/*
 * Runs the manager app against a real service process: orders are posted over HTTP before launch,
 * the app starts through Harness.Start, and the view model's incrementally loading list is paged
 * by calling LoadMoreItemsAsync on the UI thread. Tests cover paging order, delete on success and
 * on service failure, refresh, and navigation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PickingManager.Common;
using PickingManager.Models;
using PickingManager.Services;
using PickingManager.ViewModels;
using Windows.UI.Xaml.Data;
using Xunit;
using static Picking.Tests.Harness;

namespace Picking.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// Orders are posted before launch so the first load sees them. Each gets barcode "8" plus
        /// its name and quantity 1.
        /// </summary>
        private static BasicPage StartManager(Service service, params string[] orders)
        {
            foreach (var name in orders)
                service.Post("Order", new { ArticleName = name, ArticleBarcode = "8" + name, Quantity = 1 });
            var page = (BasicPage)Start(PickingManager.Program.Main);
            Assert.Contains("[screen] OrdersPage", Output);
            return page;
        }

        private static OrdersViewModel ViewModel(BasicPage page) => (OrdersViewModel)page.DataContext;

        /// <summary>
        /// Returns every item loaded so far, not only the new batch, so a second call shows the
        /// whole list.
        /// </summary>
        private static async Task<List<string>> Load(ISupportIncrementalLoading orders, uint count)
        {
            await OnUI(() => orders.LoadMoreItemsAsync(count));
            return ((IEnumerable<Order>)orders).Select(o => o.ArticleName).ToList();
        }

        [Fact]
        public async Task OrdersAreReadNewestUpdatedFirstAPageAtATime()
        {
            using var service = new Service();
            var orders = ViewModel(StartManager(service, "A", "B", "C")).Orders;

            // With A, B and C posted in that order, newest first gives C and B for a request of 2.
            // The second request adds only A, the one left, and HasMoreItems turns false.
            Assert.Equal(new[] { "C", "B" }, await Load(orders, 2));
            Assert.True(orders.HasMoreItems);
            Assert.Equal(new[] { "C", "B", "A" }, await Load(orders, 2));
            Assert.False(orders.HasMoreItems);
        }

        [Fact]
        public async Task DeleteRemovesTheSelectedOrderAndReloads()
        {
            using var service = new Service();
            var viewModel = ViewModel(StartManager(service, "A", "B"));
            var orders = viewModel.Orders;
            // Items must be loaded before First can select one.
            await Load(orders, 10);

            await OnUI(() =>
            {
                viewModel.SelectedOrder = ((IEnumerable<Order>)orders).First();
                viewModel.DeleteOrderCommand.Execute(null);
            });

            // The reload replaces Orders with a new collection, so a changed reference marks it
            // done.
            WaitFor(() => viewModel.Orders != orders, "the reload");
            Assert.Null(viewModel.SelectedOrder);
            Assert.Equal(new[] { "A" }, service.Get("Order").Select(o => (string)o["ArticleName"]));
            Assert.Equal(new[] { "A" }, await Load(viewModel.Orders, 10));

            orders = viewModel.Orders;
            // With the service stopped, the delete fails. The app shows an error dialog and waits
            // for an answer; once that is given, it still reloads and clears IsBusy.
            service.Dispose();
            await OnUI(() =>
            {
                viewModel.SelectedOrder = ((IEnumerable<Order>)orders).First();
                viewModel.DeleteOrderCommand.Execute(null);
            });

            WaitFor(() => Output.Contains("[dialog] Errore: "), "the error");
            Answer("");
            WaitFor(() => viewModel.Orders != orders && !viewModel.IsBusy, "the reload");
        }

        [Fact]
        public async Task RefreshReadsTheListAgain()
        {
            using var service = new Service();
            var page = StartManager(service, "A");
            var viewModel = ViewModel(page);
            var orders = viewModel.Orders;
            await Load(orders, 10);
            // B is posted after the first load, so only a fresh read can show it, first as the
            // newest.
            service.Post("Order", new { ArticleName = "B", ArticleBarcode = "8B", Quantity = 2 });

            await OnUI(() => page.RefreshButtonCommand.Execute(null));

            Assert.NotSame(orders, viewModel.Orders);
            Assert.Equal(new[] { "B", "A" }, await Load(viewModel.Orders, 10));
        }

        [Fact]
        public async Task NavigatingToAPageActivatesItsViewModel()
        {
            using var service = new Service();
            // Started with no orders, so A, posted afterwards, can only appear through a read made
            // after the second navigation.
            var first = StartManager(service);
            service.Post("Order", new { ArticleName = "A", ArticleBarcode = "8A", Quantity = 1 });

            await OnUI(() => new NavigationService().Navigate(typeof(PickingManager.Views.OrdersPage)));

            // Two screen lines show that the navigation displayed the page a second time.
            Assert.Equal(2, Count(Output, "[screen] OrdersPage"));
            Assert.Equal(new[] { "A" }, await Load(ViewModel(first).Orders, 10));
        }
    }
}
