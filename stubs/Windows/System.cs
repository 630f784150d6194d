// Stand-in for the Windows Runtime's storage, network, device and launcher services the apps call.
// Bluetooth devices come from the setting BLUETOOTH_DEVICES ("Name=host:port;..."); unset means Bluetooth is off.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Networking;

namespace Windows.Foundation.Collections
{
    public interface IPropertySet
    {
        object this[string key] { get; set; }
    }
}

namespace Windows.Storage
{
    using Windows.Foundation.Collections;

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public sealed class ApplicationDataContainer
    {
        private class PropertySet : IPropertySet
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public object this[string key]
            {
                get => values.TryGetValue(key, out var value) ? value : null;
                set => values[key] = value;
            }
        }

        public IPropertySet Values { get; } = new PropertySet();
    }
}

namespace Windows.Storage.Streams
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }

    public enum InputStreamOptions
    {
        None,
        Partial,
        ReadAhead,
    }

    public interface IInputStream : IDisposable
    {
        Task<int> ReadAsync(byte[] buffer, int offset, int count);
    }

    public sealed class DataReader : IDisposable
    {
        private IInputStream stream;
        private readonly List<byte> buffer = new List<byte>();

        public DataReader(IInputStream inputStream)
        {
            stream = inputStream;
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        public ByteOrder ByteOrder { get; set; }

        /// <summary>
        /// Loads up to count bytes: None waits for all of them, Partial returns what has come; 0 at the end of the stream.
        /// </summary>
        public async Task<uint> LoadAsync(uint count)
        {
            var chunk = new byte[count];
            var loaded = 0;
            do
            {
                var read = await stream.ReadAsync(chunk, loaded, chunk.Length - loaded);
                if (read == 0)
                    break;
                loaded += read;
            }
            while (InputStreamOptions == InputStreamOptions.None && loaded < count);
            buffer.AddRange(chunk.Take(loaded));
            return (uint)loaded;
        }

        public string ReadString(uint codeUnitCount)
        {
            var text = Encoding.UTF8.GetString(buffer.GetRange(0, (int)codeUnitCount).ToArray());
            buffer.RemoveRange(0, (int)codeUnitCount);
            return text;
        }

        public IInputStream DetachStream()
        {
            var detached = stream;
            stream = null;
            return detached;
        }

        public void Dispose() => stream?.Dispose();
    }
}

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            CanonicalName = hostName;
        }

        public string CanonicalName { get; }
    }
}

namespace Windows.Networking.Sockets
{
    using Windows.Storage.Streams;

    public sealed class StreamSocket : IDisposable
    {
        private class SocketInputStream : IInputStream
        {
            private readonly NetworkStream stream;

            public SocketInputStream(NetworkStream stream)
            {
                this.stream = stream;
            }

            public Task<int> ReadAsync(byte[] buffer, int offset, int count) => stream.ReadAsync(buffer, offset, count);

            public void Dispose() => stream.Dispose();
        }

        private readonly TcpClient client = new TcpClient();

        public IInputStream InputStream { get; private set; }

        public async Task ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            // Only a numeric port works here, since the service name is parsed as an int; Windows
            // also accepts a service name in its place.
            await client.ConnectAsync(remoteHostName.CanonicalName, int.Parse(remoteServiceName));
            InputStream = new SocketInputStream(client.GetStream());
        }

        public void Dispose() => client.Dispose();
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        None,
        LocalAccess,
        ConstrainedInternetAccess,
        InternetAccess,
    }

    public sealed class ConnectionProfile
    {
        /// <summary>
        /// Always InternetAccess in this stub, whatever the link; Windows reports the level the
        /// connection actually has.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() => NetworkConnectivityLevel.InternetAccess;
    }

    public delegate void NetworkStatusChangedEventHandler(object sender);

    /// <summary>
    /// Online while .NET reports a network; its changes come from .NET's NetworkChange.
    /// </summary>
    public static class NetworkInformation
    {
        static NetworkInformation()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) => NetworkStatusChanged?.Invoke(null);
        }

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged;

        public static ConnectionProfile GetInternetConnectionProfile()
            => NetworkInterface.GetIsNetworkAvailable() ? new ConnectionProfile() : null;
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        private DeviceInformation(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }

        public string Id { get; }

        /// <summary>
        /// The paired devices of BLUETOOTH_DEVICES; unset, Bluetooth is off.
        /// </summary>
        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            var setting = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES");
            if (setting == null)
                throw new COMException("Bluetooth is turned off.", -2147023729);
            var devices = setting.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.Split('=', 2))
                .Select(d => new DeviceInformation(d[0], d[1]));
            return Task.FromResult(new DeviceInformationCollection(devices.ToList()));
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> devices)
            : base(devices)
        {
        }
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        public static RfcommServiceId SerialPort { get; } = new RfcommServiceId();
    }

    public sealed class RfcommDeviceService : IDisposable
    {
        public HostName ConnectionHostName { get; private set; }

        public string ConnectionServiceName { get; private set; }

        /// <summary>
        /// A fixed string in this stub, and FindAllAsync ignores the filter it is given; Windows
        /// returns an AQS selector and filters the devices by it.
        /// </summary>
        public static string GetDeviceSelector(RfcommServiceId serviceId) => "SerialPort";

        /// <summary>
        /// The device's id is its "host:port".
        /// </summary>
        public static Task<RfcommDeviceService> FromIdAsync(string deviceId)
        {
            var address = deviceId.Split(':');
            return Task.FromResult(new RfcommDeviceService { ConnectionHostName = new HostName(address[0]), ConnectionServiceName = address[1] });
        }

        /// <summary>
        /// Holds no device: the socket alone carries the link.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            // Only prints the URI and reports true; Windows starts the app registered for the URI
            // and reports whether that worked.
            Console.WriteLine($"[launch] {uri}");
            return Task.FromResult(true);
        }
    }
}
