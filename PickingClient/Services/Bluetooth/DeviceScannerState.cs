/*
 * Outcomes of connecting a scanner, returned by ConnectAsync and kept in DeviceScannerState.
 */
namespace PickingClient.Services.Bluetooth
{
    public enum DeviceScannerState
    {
        Disconnected,
        Connected,
        ConnectionFailed,
        DeviceNotFound,
        BluetoothDisabled,
        Error,
    }
}
