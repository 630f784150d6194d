/*
 * Connects to a paired Bluetooth serial-port (RFCOMM) device whose name starts with a given
 * prefix, and turns the text it sends into data events. ConnectAsync lists serial-port services,
 * opens a StreamSocket, wraps its input in a DataReader and starts StartReaderAsync, which reads
 * one chunk per pass and then starts the next pass itself. Connect and read failures go to
 * SocketError, which uses the shared SocketClose flag to report a failure once and maps the
 * current DeviceScannerState to a disconnect, Bluetooth-disabled or error event. Dispose sets
 * SocketClose before releasing the reader, socket and service, so the loop's last failure raises
 * nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.Sockets;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

namespace PickingClient.Services.Bluetooth
{
    public class BluetoothBarcodeReader : DeviceScanner, IDisposable
    {

        private RfcommDeviceService service;
        private StreamSocket socket;

        private DataReader reader;
        private InputStreamOptions inputStreamOptions;
        private ByteOrder byteOrder;
        /// <summary>
        /// Most bytes asked for in one LoadAsync; with Partial options a load can complete with
        /// fewer.
        /// </summary>
        private uint sizeBuffer;
        /// <summary>
        /// True while the link is being closed on purpose or a failure has already been reported;
        /// SocketError does nothing while it is set.
        /// </summary>
        private bool socketClose;
        /// <summary>
        /// When true, chunks are gathered in readerCode until one ends with a carriage return.
        /// </summary>
        private bool useEndLine;
        public InputStreamOptions InputStreamOptions
        {
            get { return inputStreamOptions; }
            set { inputStreamOptions = value; }
        }
        public ByteOrder ByteOrder
        {
            get { return byteOrder; }
            set { byteOrder = value; }
        }
        public uint SizeBuffer
        {
            get { return sizeBuffer; }
            set { sizeBuffer = value; }
        }


        public bool SocketClose
        {
            get { return socketClose; }
            set { socketClose = value; }
        }

        public bool UseEndLine
        {
            get { return useEndLine; }
            set { useEndLine = value; }
        }

        /// <summary>
        /// Defaults to a 128-byte buffer, no line framing, little-endian order and partial reads.
        /// </summary>
        public BluetoothBarcodeReader() : this(128, false) { }

        public BluetoothBarcodeReader(uint sizeBuffer, bool useEndLine) : this(sizeBuffer, useEndLine, ByteOrder.LittleEndian, InputStreamOptions.Partial) { }

        public BluetoothBarcodeReader(uint sizeBuffer, bool useEndLine, ByteOrder byteOrder, InputStreamOptions inputStreamOption)
        {
            ByteOrder = byteOrder;
            InputStreamOptions = inputStreamOption;
            SizeBuffer = sizeBuffer;
            UseEndLine = useEndLine;
        }

        /// <summary>
        /// Holds the unfinished code between chunks in end-line mode; ConnectAsync does not clear
        /// it.
        /// </summary>
        private string readerCode = string.Empty;

        public override async Task<DeviceScannerState> ConnectAsync(string deviceName)
        {

            DeviceInformationCollection devices = null;

            try
            {
                // Only devices offering the serial-port RFCOMM service are listed.
                devices = await DeviceInformation.FindAllAsync(RfcommDeviceService.GetDeviceSelector(RfcommServiceId.SerialPort));
            }
            catch (Exception ex)
            {
                // For this one HResult, SocketClose is cleared so SocketError does not return
                // early, and the BluetoothDisabled state makes it raise the Bluetooth-disabled
                // event; other exceptions keep the earlier state.
                if (ex.HResult == -2147023729)
                {
                    SocketClose = false;
                    DeviceScannerState = DeviceScannerState.BluetoothDisabled;
                }

                SocketError(ex.Message);
            }

            if (devices == null)
            {
                // The caller gets whatever state SocketError left.
                return DeviceScannerState;
            }

            // The first name starting with the prefix wins, so "SCN" would match "SCN-01".
            var device = devices.Where(d => d.Name.StartsWith(deviceName)).FirstOrDefault();

            if (device != null)
            {
                try
                {

                    // A reconnect releases the earlier service, socket and reader rather than
                    // leaving them open.
                    if (service != null)
                    {
                        service.Dispose();
                    }

                    service = await RfcommDeviceService.FromIdAsync(device.Id);

                    if (socket != null)
                    {
                        // Marked closed first, so the failure of the earlier read loop is not
                        // reported as a disconnect of the new link.
                        SocketClose = true;
                        socket.Dispose();
                    }

                    if (reader != null)
                    {
                        reader.Dispose();
                    }

                    socket = new StreamSocket();

                    await socket.ConnectAsync(service.ConnectionHostName, service.ConnectionServiceName);

                    reader = new DataReader(socket.InputStream);
                    reader.InputStreamOptions = InputStreamOptions;
                    reader.ByteOrder = ByteOrder;

                    // Not awaited: the loop runs in the background and ConnectAsync goes on at its
                    // first await.
                    StartReaderAsync(UseEndLine);

                    // Cleared only once the new socket and loop are in place, so later read
                    // failures are reported again.
                    SocketClose = false;
                    DeviceScannerState = DeviceScannerState.Connected;

                }
                catch (Exception ex)
                {
                    // Set before SocketError so it keeps ConnectionFailed and raises an error
                    // instead of a disconnect. If an earlier socket was closed above, SocketClose
                    // is still true and SocketError returns without an event, leaving only the
                    // returned state.
                    DeviceScannerState = DeviceScannerState.ConnectionFailed;
                    SocketError(ex.Message);
                }

            }
            else
            {
                DeviceScannerState = DeviceScannerState.DeviceNotFound;
            }

            return DeviceScannerState;
        }


        /// <summary>
        /// Each pass awaits one load and, if it got bytes, starts the next pass; a zero-byte load
        /// ends the loop without an event. In end-line mode the chunks "1234" and "56\r" give
        /// "123456"; a carriage return inside a chunk is only kept, because just the chunk's end is
        /// checked.
        /// </summary>
        private async void StartReaderAsync(bool useEndLine)
        {
            // The pass keeps the reader it started with, so the failure of a reader that a
            // reconnect has since replaced is not reported.
            var reader = this.reader;
            try
            {
                // With Partial options this completes once any bytes arrive, up to SizeBuffer.
                var bytes = await reader.LoadAsync(SizeBuffer);
                if (bytes != 0)
                {

                    // Decodes exactly the loaded bytes with the reader's encoding, UTF-8 unless it
                    // is changed.
                    var chunk = reader.ReadString(bytes);

                    if (useEndLine)
                    {
                        this.readerCode += chunk;

                        if (chunk.EndsWith("\r"))
                        {
                            this.readerCode = this.readerCode.TrimEnd('\r');
                            RaiseOnDataReceived(this.readerCode);
                            this.readerCode = string.Empty;
                        }

                        StartReaderAsync(true);
                    }
                    else
                    {
                        RaiseOnDataReceived(chunk);
                        StartReaderAsync(false);
                    }
                }

            }
            catch (Exception ex)
            {
                if (!SocketClose && reader == this.reader)
                    SocketError(ex.Message);

            }
        }

        /// <summary>
        /// Only the first failure after a connect gets through; ConnectAsync clears SocketClose
        /// again.
        /// </summary>
        private void SocketError(string errMessage)
        {
            try
            {
                if (SocketClose) return;

                SocketClose = true;

                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }


                // A live link that breaks raises the disconnect event, which the manager uses to
                // reconnect.
                if (DeviceScannerState == DeviceScannerState.Connected)
                {
                    DeviceScannerState = DeviceScannerState.Disconnected;
                    RaiseOnDeviceDisconnected();
                }
                else if (DeviceScannerState == DeviceScannerState.BluetoothDisabled)
                {
                    RaiseOnBluetoothDisabled();
                }
                else
                {
                    // ConnectionFailed is kept so the caller sees why; any other state becomes
                    // Disconnected.
                    if (DeviceScannerState != DeviceScannerState.ConnectionFailed)
                        DeviceScannerState = DeviceScannerState.Disconnected;

                    RaiseOnError(errMessage);
                }
            }
            catch
            {
                // An exception from a subscriber's handler is swallowed and only recorded in the
                // state.
                DeviceScannerState = DeviceScannerState.Error;
            }
        }




        public void Dispose()
        {
            // Marked closed first, so the failure of the running read loop is not reported as a
            // disconnect.
            SocketClose = true;

            // Separate try blocks, so a failure with the reader does not stop the socket and
            // service from being released.
            try
            {
                if (reader != null)
                {
                    // Detaching first keeps the reader's disposal from closing the socket's
                    // stream; the socket is closed on its own below.
                    reader.DetachStream();
                    reader.Dispose();
                    reader = null;
                }
            }
            catch
            {
            }

            try
            {

                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }

                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }
            catch
            {
            }


        }
    }
}
