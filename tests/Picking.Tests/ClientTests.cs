using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using PickingClient.Services.Bluetooth;
using PickingClient.ViewModels;
using PickingManager.Services;
using Windows.Storage.Streams;
using Xunit;
using static Picking.Tests.Harness;

namespace Picking.Tests
{
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own service, and Dispose shuts it down; tests that dispose it early
        /// use that to take the service down while the client runs.
        /// </summary>
        private readonly Service service = new Service();
        private readonly Scanner scanner = new Scanner();

        public ClientTests()
        {
            // Pairing here puts the scanner among the devices before every ClientTests test, so
            // StartClient can wait for the link.
            scanner.Pair();
        }

        public void Dispose() => service.Dispose();

        /// <summary>
        /// Starts the client with the catalogue on the service and waits until it is counted and the scanner linked.
        /// </summary>
        private MainViewModel StartClient(int articles = 3)
        {
            // Barcodes are "80000" + i, so the default three articles are 800001 to 800003, the
            // codes the tests scan; 800002 belongs to "Articolo 2".
            for (var i = 1; i <= articles; i++)
                service.Post("Article", new { Name = "Articolo " + i, Barcode = "80000" + i });
            var viewModel = (MainViewModel)Start(PickingClient.Program.Main).DataContext;
            scanner.WaitConnected();
            // Waiting for the count as well as the link means the catalogue has been pulled before
            // any code is scanned.
            WaitFor(() => viewModel.ArticlesCount == articles, "the catalogue");
            return viewModel;
        }

        private static async Task RunAsync(PickingManager.Common.AutoRelayCommand command, string doneLine)
        {
            // The done line is counted before the command runs, so a line printed earlier, such as
            // the Tick.wav played at start, doesn't end the wait; only a further one does.
            var done = Count(Output, doneLine);
            await OnUI(() => command.Execute(null));
            WaitFor(() => Count(Output, doneLine) > done, doneLine);
        }

        [Fact]
        public void StartCountsTheCatalogueKeptLocally()
        {
            StartClient();

            Assert.Contains("[screen] MainPage", Output);
            Assert.Contains("[sound] Tick.wav", Output);
            Assert.True(File.Exists("localstore.db"));
        }

        [Fact]
        public void ScannedCodesBuildTheOrder()
        {
            var viewModel = StartClient();

            // Two scans of 800002 must make one row with quantity 2, not two rows; 999 matches no
            // article and raises the error dialog, which is answered with an empty line, the
            // dialog's default, before the test goes on.
            scanner.Send("800002");
            scanner.Send("800002");
            scanner.Send("999");
            WaitForLine("[dialog] Errore: Articolo non trovato.");
            Answer("");

            // Orders may still be null, or empty, before the first row arrives, hence the
            // null-conditional chain.
            WaitFor(() => viewModel.Orders?.SingleOrDefault()?.Quantity == 2, "the order row");
            Assert.Equal("Articolo 2", viewModel.Orders.Single().ArticleName);
            // Each valid scan plays ValidCode.wav once and the unknown code plays Error.wav once:
            // 2 and 1.
            Assert.Equal(2, Count(Output, "[sound] ValidCode.wav"));
            Assert.Equal(1, Count(Output, "[sound] Error.wav"));
        }

        [Fact]
        public async Task ConfirmOrderLeavesTheOrderOnTheServiceAndStartsANewOne()
        {
            var viewModel = StartClient();
            scanner.Send("800001");
            scanner.Send("800001");
            WaitFor(() => viewModel.Orders?.SingleOrDefault()?.Quantity == 2, "the order row");

            await OnUI(() => viewModel.ConfirmOrderCommand.Execute(null));
            WaitForLine("[dialog] Conferma ordine: Dati dell'ordine caricati sul servizio.");
            Answer("");

            var order = service.Get("Order").Single();
            Assert.Equal(("800001", 2), ((string)order["ArticleBarcode"], (int)order["Quantity"]));
            Assert.Contains("[hub] OrderHub.ConfirmOrder: order confirmed", service.Log);
            // Confirming empties the local order, so the next scan of 800001 starts a new row with
            // quantity 1.
            Assert.Empty(viewModel.Orders);

            scanner.Send("800001");
            WaitFor(() => viewModel.Orders.SingleOrDefault()?.Quantity == 1, "a new order row");

            // With the service down, confirmation ends in an error dialog, and the unsent row must
            // keep its quantity of 1.
            service.Dispose();
            await OnUI(() => viewModel.ConfirmOrderCommand.Execute(null));
            WaitFor(() => Output.Contains("[dialog] Errore: "), "the error");
            Answer("");
            WaitFor(() => !viewModel.IsBusy, "the end of the confirmation");
            Assert.Equal(1, viewModel.Orders.Single().Quantity);
        }

        [Fact]
        public void StartWithTheServiceDownShowsTheErrorAndLinksTheScanner()
        {
            // The service is gone before start, so the catalogue pull fails with a dialog; the
            // client must still link the scanner and finish with a local count of 0.
            service.Dispose();
            var viewModel = (MainViewModel)Start(PickingClient.Program.Main).DataContext;

            WaitFor(() => Output.Contains("[dialog] Errore: "), "the error");
            Answer("");
            scanner.WaitConnected();
            WaitFor(() => !viewModel.IsBusy, "the local count");
            Assert.Equal(0, viewModel.ArticlesCount);
        }

        [Fact]
        public async Task UpdateArticlesPullsOnlyWhenOnline()
        {
            // Two articles at start, so the one posted next makes three once pulled.
            var viewModel = StartClient(2);

            service.Post("Article", new { Name = "Nuovo", Barcode = "800009" });
            await RunAsync(viewModel.UpdateArticlesCommand, "[sound] Tick.wav");
            WaitFor(() => viewModel.ArticlesCount == 3, "the pulled article");

            // Offline, the update still ends with Tick.wav but pulls nothing, so the count stays 3
            // although the service holds a fourth article.
            await OnUI(() => viewModel.IsOnline = false);
            service.Post("Article", new { Name = "Offline", Barcode = "800010" });
            await RunAsync(viewModel.UpdateArticlesCommand, "[sound] Tick.wav");
            WaitFor(() => !viewModel.IsBusy);
            Assert.Equal(3, viewModel.ArticlesCount);
        }

        [Fact]
        public async Task DeleteArticlesCacheEmptiesTheLocalCatalogue()
        {
            var viewModel = StartClient();

            await OnUI(() => viewModel.DeleteArticlesCacheCommand.Execute(null));
            WaitFor(() => viewModel.ArticlesCount == 0, "the purge");

            // After the purge, an offline update must not refill the catalogue, so the count stays
            // 0.
            await OnUI(() => viewModel.IsOnline = false);
            await RunAsync(viewModel.UpdateArticlesCommand, "[sound] Tick.wav");
            WaitFor(() => !viewModel.IsBusy);
            Assert.Equal(0, viewModel.ArticlesCount);
        }

        [Fact]
        public async Task GoingOnlineStartsTheHubConnection()
        {
            StartClient();
            WaitFor(() => Count(service.Log, "[hub] connected") == 1, "the hub connection");
            // The view model is taken from SimpleIoc under its own key without caching, not from
            // the page; switching its IsOnline off and on must still open a second hub connection.
            var viewModel = await OnUI(() => Task.FromResult(SimpleIoc.Default.GetInstanceWithoutCaching<MainViewModel>("not activated")));

            await OnUI(() => viewModel.IsOnline = false);
            await OnUI(() => viewModel.IsOnline = true);

            WaitFor(() => Count(service.Log, "[hub] connected") == 2, "a second hub connection");
        }
    }

    /// <summary>
    /// The scanner link as the locator joins it: a BluetoothBarcodeReader behind the BluetoothManager.
    /// </summary>
    public class ScannerLinkTests
    {
        private readonly Scanner scanner = new Scanner();
        private readonly BluetoothBarcodeReader reader = new BluetoothBarcodeReader(1, true, ByteOrder.LittleEndian, InputStreamOptions.None);
        private readonly BluetoothManager manager;

        public ScannerLinkTests()
        {
            Clear();
            // Messenger.Reset drops registrations left by earlier tests, such as the code handler
            // ConnectingAgainKeepsTheNewLink registers.
            Messenger.Reset();
            manager = new BluetoothManager(reader, new DialogMessageService());
        }

        /// <summary>
        /// Connects with the devices given, expects the dialog, then pairs the scanner and answers: the retry connects.
        /// </summary>
        private async Task ShowsTheDialogThenRetries(string devices, string dialog)
        {
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", devices);
            var connecting = manager.ConnectAsync("CS3070");

            WaitForLine(dialog);
            // The scanner is paired only after the dialog shows and before it is answered, so just
            // the retry that follows the answer can find it.
            scanner.Pair();
            Answer("");

            scanner.WaitConnected();
            Assert.Equal(DeviceScannerState.Connected, await connecting);
        }

        [Fact]
        public Task DeviceNotFoundShowsADialogThenRetries()
            => ShowsTheDialogThenRetries("Altro=127.0.0.1:1", "[dialog] Device non trovato: Impossibile accoppiare il device. Controlla che sia accesso e riprova.");

        [Fact]
        public Task ConnectionErrorShowsADialogThenRetries()
            => ShowsTheDialogThenRetries($"CS3070 test=127.0.0.1:{Service.FreePort()}", "[dialog] Impossibile stabilire la connessione: Errore durante il tentativo di connessione.");

        [Fact]
        public async Task BluetoothOffOpensTheBluetoothSettings()
        {
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", null);

            Assert.Equal(DeviceScannerState.BluetoothDisabled, await manager.ConnectAsync("CS3070"));
            Assert.Contains("[launch] ms-settings-bluetooth:", Output);
        }

        [Fact]
        public async Task ALostLinkReconnects()
        {
            scanner.Pair();
            Assert.Equal(DeviceScannerState.Connected, await manager.ConnectAsync("CS3070"));
            scanner.WaitConnected();

            // After the link drops, the manager must connect again by itself and report Connected.
            scanner.Drop();

            scanner.WaitConnected();
            WaitFor(() => manager.DeviceState == DeviceScannerState.Connected, "the reconnection");
        }

        [Fact]
        public async Task ConnectingAgainKeepsTheNewLink()
        {
            string code = null;
            // The code must arrive as a NotificationMessage<string> on the default messenger,
            // showing that the second link is the one being read.
            Messenger.Default.Register<NotificationMessage<string>>(this, m => code = m.Content);
            scanner.Pair();
            await manager.ConnectAsync("CS3070");
            scanner.WaitConnected();

            var again = manager.ConnectAsync("CS3070");
            scanner.WaitConnected();
            scanner.Send("800001");

            WaitFor(() => code == "800001", "the code on the new link");
            Assert.Equal(DeviceScannerState.Connected, await again);
            // No third connection may follow within a second: the first link's loss after the
            // second connect must not start a reconnection.
            Assert.False(scanner.ConnectsWithin(1000), "The app connected a third time.");
        }

        [Fact]
        public async Task ADisposedReaderDoesNotReconnect()
        {
            scanner.Pair();
            await manager.ConnectAsync("CS3070");
            scanner.WaitConnected();

            // Disposing the reader ends the link, and the manager must not treat that as a lost
            // link to reconnect.
            reader.Dispose();

            Assert.False(scanner.ConnectsWithin(1000), "The disposed reader reconnected.");
        }
    }
}
