using System;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.WindowsAzure.MobileServices;
using PickingManager.Navigation;
using PickingManager.Services;

namespace PickingManager.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // services
            SimpleIoc.Default.Register<INavigationService, NavigationService>();
            SimpleIoc.Default.Register<IMessageService, DialogMessageService>();
            // navigation
            SimpleIoc.Default.Register<AppNavigator>(true);

            // The handler renames the system properties in the queries, e.g. __updatedAt to UpdatedAt.
            SimpleIoc.Default.Register<IMobileServiceClient>(() =>
                new MobileServiceClient(
                    Environment.GetEnvironmentVariable("PICKING_SERVICE_URL") ?? "https://pickingservice.example/",
                    "YOUR_APPLICATION_KEY",
                    new SystemPropertiesHandler()));

            // view models
            SimpleIoc.Default.Register<OrdersViewModel>();
        }

        public OrdersViewModel OrdersViewModel
        {
            get { return ServiceLocator.Current.GetInstance<OrdersViewModel>(); }
        }
    }
}
