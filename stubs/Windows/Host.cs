// Stand-in for the Windows Runtime application host: one UI thread with its own dispatcher, the launch and
// the suspension at the end. It prints what a user would see; nothing is rendered.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Core;

namespace Windows.UI.Core
{
    /// <summary>
    /// The UI thread's dispatcher: work posted to it runs, in order, on the thread that runs the application.
    /// </summary>
    public sealed class CoreDispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;
        private bool running = true;

        public bool HasThreadAccess => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        internal void Run(Action first)
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            Post(_ => first(), null);
            while (running)
                queue.Take()();
        }

        internal void Stop() => Post(_ => running = false, null);
    }
}

namespace Windows.UI.Xaml
{
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public class ApplicationInitializationCallbackParams
    {
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event SuspendingEventHandler Suspending;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        protected void InitializeComponent() => XamlReader.LoadResources(this);

        /// <summary>
        /// Runs the application on this thread until the process is stopped (Ctrl+C or SIGTERM), then raises Suspending.
        /// </summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            var dispatcher = new CoreDispatcher();
            Window.Current = new Window(dispatcher);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; dispatcher.Stop(); };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; dispatcher.Stop(); });
            dispatcher.Run(() =>
            {
                callback(new ApplicationInitializationCallbackParams());
                Current.OnLaunched(new LaunchActivatedEventArgs());
            });
            Current.Suspending?.Invoke(Current, new SuspendingEventArgs());
        }
    }

    public sealed class Window
    {
        internal Window(CoreDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public static Window Current { get; internal set; }

        public CoreDispatcher Dispatcher { get; }

        public object Content { get; set; }

        public void Activate()
        {
        }
    }
}

namespace Windows.ApplicationModel
{
    public interface ISuspendingOperation
    {
    }

    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public class SuspendingEventArgs
    {
        private class Operation : ISuspendingOperation
        {
        }

        public ISuspendingOperation SuspendingOperation { get; } = new Operation();
    }
}

namespace Windows.ApplicationModel.Activation
{
    public class LaunchActivatedEventArgs
    {
        public string Arguments { get; } = string.Empty;
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    /// <summary>
    /// Stand-in for MVVM Light's DispatcherHelper, whose published builds need WPF or Windows.
    /// </summary>
    public static class DispatcherHelper
    {
        private static CoreDispatcher uiDispatcher;

        public static void Initialize() => uiDispatcher = Windows.UI.Xaml.Window.Current.Dispatcher;

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (uiDispatcher.HasThreadAccess)
                action();
            else
                uiDispatcher.Post(_ => action(), null);
        }
    }
}
