using Windows.Networking.Connectivity;

namespace PickingManager.Services
{
    using System;

    /// <summary>
    /// An utility class for network operations.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Subscribes on first use of this class and never unsubscribes.
        /// </summary>
        static Network()
        {
            // NetworkStatusChanged is raised off the UI thread, so InternetConnectionChanged is
            // too; subscribers must marshal UI updates themselves.
            NetworkInformation.NetworkStatusChanged += s =>
            {
                if (InternetConnectionChanged != null)
                {
                    // Connectivity is re-read here because the system event fires on any network
                    // change; subscribers may get the same value repeatedly.
                    var args = new InternetConnectionChangedEventArgs(IsConnected);
                    InternetConnectionChanged(null, args);
                }
            };
        }

        /// <summary>
        /// Used to receive notifications about Internet connection's status changes.
        /// </summary>
        public static event EventHandler<InternetConnectionChangedEventArgs> InternetConnectionChanged;

        /// <summary>
        /// Gets a value indicating whether the device is connected to Internet.
        /// </summary>
        /// <value>
        /// <c>true</c> if the device is connected to Internet; otherwise, <c>false</c>.
        /// </value>
        public static bool IsConnected
        {
            get
            {
                var profile = NetworkInformation.GetInternetConnectionProfile();
                // No profile means offline; limited or constrained access also counts as offline.
                return (profile != null)
                    && (profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess);
            }
        }
    }

    /// <summary>
    /// Contains information about changes of the Internet connection's status.
    /// </summary>
    public class InternetConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="isConnected">if set to <c>true</c> [is connected].</param>
        public InternetConnectionChangedEventArgs(bool isConnected)
        {
            this.isConnected = isConnected;
        }

        private bool isConnected;

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get { return this.isConnected; }
        }
    }
}
