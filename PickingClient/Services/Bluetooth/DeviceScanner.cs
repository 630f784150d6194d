using System;
using System.Threading.Tasks;

namespace PickingClient.Services.Bluetooth
{
    /// <summary>
    /// A device that reads codes: it connects to a device by name and reports each code, a disconnect, disabled
    /// Bluetooth or an error through its events.
    /// </summary>
    public abstract class DeviceScanner
    {
        public event Action<string> DataReceived;
        public event Action DeviceDisconnected;
        public event Action BluetoothDisabled;
        public event Action<string> Error;

        public DeviceScannerState DeviceScannerState { get; protected set; }

        public abstract Task<DeviceScannerState> ConnectAsync(string deviceName);

        public DeviceScanner OnDataReceived(Action<string> handler)
        {
            DataReceived += handler;
            return this;
        }

        public DeviceScanner OnDeviceDisconnected(Action handler)
        {
            DeviceDisconnected += handler;
            return this;
        }

        protected void RaiseOnDataReceived(string code) => DataReceived?.Invoke(code);

        protected void RaiseOnDeviceDisconnected() => DeviceDisconnected?.Invoke();

        protected void RaiseOnBluetoothDisabled() => BluetoothDisabled?.Invoke();

        protected void RaiseOnError(string message) => Error?.Invoke(message);
    }
}
