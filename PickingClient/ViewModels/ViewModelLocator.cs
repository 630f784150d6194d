/*
 * Registers services and the main view model in the MvvmLight SimpleIoc container when the locator
 * is constructed, then serves the view model to bindings through the common service locator. The
 * Register helpers skip types already in the container, so building a second locator leaves their
 * existing registrations in place.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using PickingManager.Navigation;
using PickingManager.Services;
using Microsoft.WindowsAzure.MobileServices;
using PickingClient.Services.Bluetooth;
using Windows.Storage.Streams;

namespace PickingClient.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {

        protected void Register<TInterface, TClass>(bool createInstanceImmediately = false)
            where TInterface : class
            where TClass : class, TInterface
        {
            if (!SimpleIoc.Default.IsRegistered<TInterface>())
                SimpleIoc.Default.Register<TInterface, TClass>(createInstanceImmediately);
        }

        protected void Register<TClass>(bool createInstanceImmediately = false)
            where TClass : class
        {
            if (!SimpleIoc.Default.IsRegistered<TClass>())
                SimpleIoc.Default.Register<TClass>(createInstanceImmediately);
        }

        protected void Register<TClass>(Func<TClass> factory)
            where TClass : class
        {
            if (!SimpleIoc.Default.IsRegistered<TClass>())
                SimpleIoc.Default.Register<TClass>(factory);
        }

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Must run before MainViewModel is read, because that getter resolves through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // services
            Register<INavigationService, NavigationService>();
            Register<IMessageService, DialogMessageService>();
            // navigation
            Register<AppNavigator>(true);
            
            // The factory runs only when the client is first resolved; the service URL comes from
            // the PICKING_SERVICE_URL environment variable, falling back to the fixed address when
            // it is unset.
            Register<IMobileServiceClient>(() => 
                new MobileServiceClient(
                    Environment.GetEnvironmentVariable("PICKING_SERVICE_URL") ?? "https://pickingservice.example/",
                    "YOUR_APPLICATION_KEY"));

            // Anyone asking the container for a DeviceScanner receives this
            // BluetoothBarcodeReader.
            Register<DeviceScanner>(() => new BluetoothBarcodeReader(1, true, ByteOrder.LittleEndian, InputStreamOptions.None));

            // Created during construction rather than on first request, so it exists from startup.
            Register<BluetoothManager>(createInstanceImmediately: true);
            
            // view models
            SimpleIoc.Default.Register<MainViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel MainViewModel
        {
            // SimpleIoc caches its default instance, so repeated reads return the same view model.
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public static void Cleanup()
        {

        }
    }
}
