namespace PickingManager.ViewModels
{
    using Microsoft.WindowsAzure.MobileServices;
    using PickingManager.Common;
    using PickingManager.Models;
    using PickingManager.Navigation;
    using PickingManager.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Windows.UI.Xaml.Data;

    public class OrdersViewModel : NetworkAwareViewModel, INavigable
    {
        // Client to interact to azure backend
        private IMobileServiceClient client;

        // The "orders" table
        private IMobileServiceTable<Order> ordersTable;

        // Service for displaying dialogs
        private IMessageService dialogService;

        // Property for binding orders from table
        private ISupportIncrementalLoading orders;

        public ISupportIncrementalLoading Orders
        {
            get { return orders; }
            set { base.Set(ref orders, value); }
        }

        // Property for binding the order's that is selected by the user in UI
        private Order selectedOrder;

        public Order SelectedOrder
        {
            get { return selectedOrder; }
            set
            {
                selectedOrder = value;
                // Raises the change even when the value is unchanged, so setting null again still
                // notifies.
                RaisePropertyChanged(() => SelectedOrder);
            }
        }

        public AutoRelayCommand DeleteOrderCommand { get; set; }

        public OrdersViewModel(IMobileServiceClient client, IMessageService dialogService)
        {
            this.client = client;
            ordersTable = client.GetTable<Order>();
            this.dialogService = dialogService;
            CreateCommands();
        }

        private void CreateCommands()
        {
            // Clears the selection, then rebuilds the list from the server rather than removing
            // the order locally, so paging restarts from the newest order.
            DeleteOrderCommand = new AutoRelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    // Delete the order from the table
                    await ordersTable.DeleteAsync(selectedOrder);

                    // Since order has been deleted then the selected order is null
                    SelectedOrder = null;
                }
                catch (Exception ex)
                {
                    // The order is kept; the reload below shows what the server holds.
                    await dialogService.ShowAsync(ex.Message, "Errore");
                }

                // Call refresh to update the UI
                RefreshOrders();
                IsBusy = false;
            });
        }

        public void Activate(object parameter, Dictionary<string, object> state)
        {
            // RefreshOrders returns before any items arrive; the bound list fetches pages on
            // demand.
            IsBusy = true;
            RefreshOrders();

            IsBusy = false;
        }

        public void Deactivate(Dictionary<string, object> state)
        {
            
        }

        private void RefreshOrders()
        {
            // Every call replaces the collection, dropping loaded pages; orders come most recently
            // updated first, and later pages continue that order.
            Orders = ordersTable.OrderByDescending(a => a.UpdatedAt).ToIncrementalLoadingCollection();
        }
    }
}
