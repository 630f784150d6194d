/*
 * Keeps one DeviceScanner connected to a named device and passes each scanned value to the app
 * through MVVM Light's default messenger as a NotificationMessage tagged "BarcodeRead". The
 * constructor subscribes once; on a disconnect the handler reconnects to the name kept in
 * slaveDevice by the last ConnectAsync. ConnectAsync stores that name, opens the Bluetooth
 * settings page if Bluetooth is disabled, and otherwise shows a dialog and retries after each
 * failure.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Threading.Tasks;
using Windows.System;
using CommonServiceLocator;
using PickingManager.Services;

namespace PickingClient.Services.Bluetooth
{
    public class BluetoothManager
    {
        private DeviceScanner deviceScanner;
        private IMessageService dialogService;

        public DeviceScannerState DeviceState { get { return deviceScanner.DeviceScannerState; } }

        public BluetoothManager(DeviceScanner deviceScanner, IMessageService dialogService)
        {
            this.deviceScanner = deviceScanner;
            this.dialogService = dialogService;
            SubscribeToScanner();
        }

        /// <summary>
        /// Written by every ConnectAsync and read by the disconnect handler.
        /// </summary>
        private string slaveDevice;

        private void SubscribeToScanner()
        {

            deviceScanner.OnDataReceived((value) =>
            {
                Messenger.Default.Send(new NotificationMessage<string>(value, "BarcodeRead"));

            })
            .OnDeviceDisconnected(async () =>
            {
                await ConnectAsync(slaveDevice);
            });

        }

        public async Task<DeviceScannerState> ConnectAsync(string slaveDevice)
        {
            this.slaveDevice = slaveDevice;

            DeviceScannerState deviceScannerStatus = await deviceScanner.ConnectAsync(slaveDevice);

            if (deviceScannerStatus == DeviceScannerState.BluetoothDisabled)
            {
                // Opens the system Bluetooth settings page and returns without retrying.
                await Launcher.LaunchUriAsync(new Uri("ms-settings-bluetooth:"));

                return DeviceState;
            }
            else if (deviceScannerStatus == DeviceScannerState.DeviceNotFound)
            {
                await dialogService.ShowAsync(
                      "Impossibile accoppiare il device. Controlla che sia accesso e riprova.",
                      "Device non trovato",
                      0,
                      new Command[] {});

                // Retries with the same name once the dialog closes; repeated failures repeat the
                // dialog and retry, so this returns only after a connect succeeds or Bluetooth is
                // found disabled.
                await ConnectAsync(slaveDevice);
            }
            else if (deviceScannerStatus != DeviceScannerState.Connected)
            {
                await dialogService.ShowAsync(
                   "Errore durante il tentativo di connessione.",
                   "Impossibile stabilire la connessione",
                   0,
                   new Command[] { } );

                await ConnectAsync(slaveDevice);
            }

            return DeviceState;
        }
    }
}
