/*
 * Runs a picking screen on top of an offline Azure Mobile Apps store. When the client's sync
 * context is not yet set up, the constructor creates a local SQLite store with Article and Order
 * tables. It then builds the commands and a SignalR proxy for OrderHub, and runs the article
 * refresh at once. Barcodes arrive as messenger notifications, are matched against the local
 * articles table, and either raise an error or add one unit to that article's order row.
 * Confirming pushes pending local changes, calls the hub, then purges local orders.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using PickingClient.Common;
using PickingClient.Models;
using PickingManager.Common;
using PickingManager.Navigation;
using PickingManager.Services;
using PickingManager.ViewModels;
using PickingClient.Services.Bluetooth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PickingClient.ViewModels
{
    public class MainViewModel : NetworkAwareViewModel, INavigable
    {
        #region Private members

        private IMobileServiceClient client;
        private IMobileServiceSyncTable<Article> articlesTable;
        private IMobileServiceSyncTable<Order> ordersTable;
        private HubConnection hubConnection;
        private IHubProxy orderHub;
        private BluetoothManager bluetoothManager;
        private IMessageService dialogService;
        private int articlesCount;
        /// <summary>
        /// Always replaced with a new list rather than changed in place, so that Set sees a
        /// different value and raises the change notification.
        /// </summary>
        private List<Order> orders;

        #endregion

        #region Public properties

        public int ArticlesCount
        {
            get { return articlesCount; }
            set { Set(ref articlesCount, value); }
        }

        public List<Order> Orders
        {
            get { return orders; }
            set { Set(ref orders, value); }
        }

        #endregion

        #region Commands and event handlers

        public AutoRelayCommand UpdateArticlesCommand { get; set; }
        public AutoRelayCommand DeleteArticlesCacheCommand { get; set; }
        public AutoRelayCommand ConfirmOrderCommand { get; set; }

        #endregion

        public MainViewModel(IMobileServiceClient client, BluetoothManager bluetoothManager, IMessageService dialogService)
        {
            this.client = client;
            // Setting up the store only when the shared client's context is not yet initialized
            // avoids defining the tables a second time.
            if (!client.SyncContext.IsInitialized)
            {
                var store = new MobileServiceSQLiteStore("localstore.db");
                store.DefineTable<Article>();
                store.DefineTable<Order>();
                // The returned task is discarded, so the constructor goes on without waiting for
                // initialization to finish.
                _ = client.SyncContext.InitializeAsync(store);
            }
            articlesTable = client.GetSyncTable<Article>();
            ordersTable = client.GetSyncTable<Order>();
            this.bluetoothManager = bluetoothManager;
            this.dialogService = dialogService;
            CreateCommands();
            UpdateArticlesCommand.Execute(null);
            // The hub connection targets the mobile service's own root address and sends the
            // application key header with each request.
            hubConnection = new HubConnection(client.ApplicationUri.AbsoluteUri);
            hubConnection.Headers["x-zumo-application"] = client.ApplicationKey;
            // Creating the proxy only prepares the hub; the connection is started later by
            // ConnectToSignalRAsync.
            orderHub = hubConnection.CreateHubProxy("OrderHub");
        }

        private void CreateCommands()
        {
            UpdateArticlesCommand = new AutoRelayCommand(async () =>
                {
                    IsBusy = true;
                    if (IsOnline)
                    {
                        try
                        {
                            await articlesTable.PullAsync();
                        }
                        catch (Exception ex)
                        {
                            // A failed pull falls back to the local table, as when offline.
                            await dialogService.ShowAsync(ex.Message, "Errore");
                        }
                    }
                    // The tick plays whether the pull succeeded, failed or was skipped while
                    // offline.
                    SoundPlayer.Play("Tick.wav");
                    var items = await articlesTable.ReadAsync();
                    // The count is read from the local table, so offline it shows whatever the
                    // last pull left behind.
                    ArticlesCount = items.Count();
                    IsBusy = false;
                });

            DeleteArticlesCacheCommand = new AutoRelayCommand(async () =>
            {
                await articlesTable.PurgeAsync();
                // After a purge the local table is empty, so the count is set to zero directly
                // instead of being read again.
                ArticlesCount = 0;
            });

            ConfirmOrderCommand = new AutoRelayCommand(async () =>
                {
                    IsBusy = true;
                    try
                    {
                        // Pushing the local inserts and updates comes first, so the server already
                        // holds the picked quantities when the hub confirmation arrives; if the push
                        // or the confirmation throws, the later steps never run, the local order is
                        // kept and the error is shown.
                        await client.SyncContext.PushAsync();
                        await orderHub.Invoke("ConfirmOrder");
                        // Clearing the local orders after the hub accepts the confirmation means
                        // the next scan of any article starts a new row at quantity 1.
                        await ordersTable.PurgeAsync();
                        Orders = new List<Order>();
                        // Busy is cleared before the dialog is awaited, so the screen is not held
                        // busy while the message is open.
                        IsBusy = false;
                        await dialogService.ShowAsync("Dati dell'ordine caricati sul servizio.", "Conferma ordine");
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        await dialogService.ShowAsync(ex.Message, "Errore");
                    }
                });

            MessengerInstance.Register<NotificationMessage<string>>(this, async message =>
                {
                    // Every other notification text carried on this message type is ignored.
                    if (message.Notification == "BarcodeRead")
                    {
                        var article = await GetArticleFromBarcodeAsync(message.Content);
                        if (article == null)
                        {
                            SoundPlayer.Play("Error.wav");
                            await dialogService.ShowAsync("Articolo non trovato.", "Errore");
                        }
                        else
                        {
                            SoundPlayer.Play("ValidCode.wav");
                            await AddArticleToOrderAsync(article);
                        }
                    }
                });
        }

        private async Task ConnectToSignalRAsync()
        {
            if (IsOnline)
            {
                // Only a disconnected connection is started; a connection that is already
                // connecting, connected or reconnecting is left alone.
                if (hubConnection.State == ConnectionState.Disconnected)
                {
                    try
                    {
                        await hubConnection.Start();
                    }
                    catch
                    {
                        // The connection stays disconnected and is started again on the next
                        // activation or network change; a confirmation meanwhile shows the error.
                    }
                }
            }
        }

        #region INavigable implementation

        public async void Activate(object parameter, Dictionary<string, object> state)
        {
            IsBusy = true;
            // The hub connection comes first, then the scanner connection, and busy stays set
            // until both have been attempted.
            await ConnectToSignalRAsync();
            await bluetoothManager.ConnectAsync("CS3070");
            IsBusy = false;
        }

        public void Deactivate(Dictionary<string, object> state)
        { }

        #endregion
        #region NetworkAwareViewModel implementation
        protected override async void OnNetworkAvailabilityChanged(bool isOnline)
        {
            // The hub reconnect is attempted before the base handler processes the new network
            // state.
            await ConnectToSignalRAsync();
            base.OnNetworkAvailabilityChanged(isOnline);
        }
        #endregion

        private async Task<Article> GetArticleFromBarcodeAsync(string barcode)
        {
            // Matching is on the exact barcode; when several articles share one, the first
            // returned is used, and null means none was found.
            var items = await articlesTable.Where(a => a.Barcode == barcode).ToListAsync();
            return items.FirstOrDefault();
        }

        private async Task AddArticleToOrderAsync(Article article)
        {
            // For example, the first scan of a barcode inserts a row with quantity 1, and a second
            // scan finds that row and updates it to 2.
            var items = await ordersTable.Where(o => o.ArticleBarcode == article.Barcode).ToListAsync();
            var order = items.FirstOrDefault();
            if (order == null)
            {
                order = new Order { ArticleBarcode = article.Barcode, ArticleName = article.Name, Quantity = 1 };
                await ordersTable.InsertAsync(order);
            }
            else
            {
                order.Quantity += 1;
                await ordersTable.UpdateAsync(order);
            }
            // The whole orders table is read again, so Orders lists every pending row and not just
            // the one changed.
            Orders = await ordersTable.ToListAsync();
        }
    }
}
