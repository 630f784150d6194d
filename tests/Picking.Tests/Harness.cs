/*
 * Redirects Console output into a shared buffer and Console input into a queue that the test
 * fills, so an app started on its own thread can be watched and its dialogs answered. Start clears
 * per-app state, moves to a new temporary directory, runs the app's entry point and blocks until a
 * new Window shows a page in its Frame. OnUI posts work to that window's dispatcher and returns a
 * task for the result, and WaitFor polls a condition for up to 20 seconds. Service runs a separate
 * HTTP server process on a loopback port, and Scanner accepts TCP connections on another. Each is
 * advertised to the app through an environment variable. Tests run one at a time because the
 * console, current directory, environment variables and container are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Picking.Tests
{
    /// <summary>
    /// Runs an app as its Program does, on a UI thread of its own; what it prints is kept, and its dialogs are
    /// answered from the test.
    /// </summary>
    public static class Harness
    {
        /// <summary>
        /// Console input for the app: ReadLine blocks until the test supplies a line, so a dialog
        /// waits for its answer instead of seeing end of input.
        /// </summary>
        private class Answers : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            /// <summary>
            /// Take has no time limit, so if a dialog is never answered, the thread reading it
            /// keeps waiting.
            /// </summary>
            public override string ReadLine() => Lines.Take();
        }

        private static readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// App threads and the test write and read concurrently, so writes go through a
        /// synchronized wrapper, and Output and Clear lock on that same object.
        /// </summary>
        private static readonly TextWriter writer = TextWriter.Synchronized(new StringWriter(output));
        private static readonly Answers answers = new Answers();

        /// <summary>
        /// Runs on first use of Harness, so the console is redirected before Start launches any
        /// app.
        /// </summary>
        static Harness()
        {
            Console.SetOut(writer);
            Console.SetIn(answers);
        }

        public static string Output
        {
            get { lock (writer) return output.ToString(); }
        }

        /// <summary>
        /// Each ReadLine consumes one queued line in order, so answers queued before a dialog opens
        /// are used by later dialogs in turn.
        /// </summary>
        public static void Answer(string line) => answers.Lines.Add(line);

        /// <summary>
        /// Matches whole lines after trimming trailing whitespace, so "\r\n" endings still match
        /// and substrings do not; "[screen] OrdersPage\r\n[screen] OrdersPage\r\n" gives 2, because
        /// the empty piece after the last '\n' matches nothing.
        /// </summary>
        public static int Count(string text, string line) => text.Split('\n').Count(l => l.TrimEnd() == line);

        public static void Clear()
        {
            lock (writer) output.Clear();
        }

        /// <summary>
        /// Clearing first keeps the previous test's lines from satisfying waits. Resetting the
        /// container and messenger drops registrations and subscribers left by the previous app,
        /// and a fresh directory hides files written by earlier runs.
        /// </summary>
        public static Page Start(ThreadStart main)
        {
            Clear();
            SimpleIoc.Default.Reset();
            Messenger.Reset();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            var window = Window.Current;
            // A background thread does not keep the test process alive if the app never exits.
            new Thread(main) { IsBackground = true }.Start();
            // Requires both a different Window and a Frame with content, meaning the app's first
            // navigation has finished.
            WaitFor(() => Window.Current != window && (Window.Current.Content as Frame)?.Content != null);
            // An empty round trip returns once the UI thread has run a posted item.
            OnUI(() => { }).Wait();
            return (Page)((Frame)Window.Current.Content).Content;
        }

        /// <summary>
        /// The completion source carries the result or exception back to the caller. It completes
        /// only when the awaited work finishes, not when its first await yields, so tests see
        /// exceptions thrown on the UI thread.
        /// </summary>
        public static Task<T> OnUI<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            Window.Current.Dispatcher.Post(async _ =>
            {
                try { done.SetResult(await work()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }

        /// <summary>
        /// An exception from action is caught inside the posted delegate and faults the returned
        /// task.
        /// </summary>
        public static Task OnUI(Action action) => OnUI(() => { action(); return Task.FromResult(true); });

        /// <summary>
        /// The condition is checked before each timeout check and then every 50 ms. After 20
        /// seconds the assertion fails, and its message carries the full captured output.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what = null)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "Timed out waiting for " + (what ?? "the app") + ". Output:\n" + Output);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits for a whole matching line, as Count defines it, not a substring.
        /// </summary>
        public static void WaitForLine(string line) => WaitFor(() => Count(Output, line) > 0, line);
    }

    /// <summary>
    /// The picking service stand-in, on a free loopback port for one test.
    /// </summary>
    public sealed class Service : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();
        private readonly HttpClient http;

        public Service()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            // Reads the server assembly's path from a metadata attribute on the test assembly
            // keyed "PickingService"; Single throws if it is missing or repeated.
            var dll = typeof(Service).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PickingService").Value;
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { RedirectStandardOutput = true });
            // Lines arrive on another thread, so appends take the same lock as Log.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            http = new HttpClient { BaseAddress = new Uri(Url) };
            http.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", "YOUR_APPLICATION_KEY");
            // Requests made after this line find the server listening. The variable is set last,
            // so an app started afterwards reads a URL that is already serving.
            Harness.WaitFor(() => Log.Contains("Now listening"), "the service");
            Environment.SetEnvironmentVariable("PICKING_SERVICE_URL", Url);
        }

        public string Url { get; }

        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        /// <summary>
        /// Port 0 lets the OS pick an unused port; stopping the listener releases it for the
        /// service to bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Blocks on the request and throws if the status is not a success.
        /// </summary>
        public void Post(string table, object item)
            => http.PostAsync("tables/" + table, new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

        public JArray Get(string table) => JArray.Parse(http.GetStringAsync("tables/" + table).Result);

        /// <summary>
        /// Waiting for exit ensures the process has ended before the next test starts its own.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A barcode scanner paired as "CS3070 test": the app connects to it over TCP and it sends codes ended by "\r".
    /// </summary>
    public sealed class Scanner
    {
        /// <summary>
        /// Port 0 picks any free port, which Device then reports.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<TcpClient> accepted = new BlockingCollection<TcpClient>();
        private TcpClient connection;

        public Scanner()
        {
            listener.Start();
            // Accepts every connection and queues each in arrival order for ConnectsWithin.
            Task.Run(async () => { while (true) accepted.Add(await listener.AcceptTcpClientAsync()); });
        }

        public string Device => $"CS3070 test=127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";

        /// <summary>
        /// Must be called before the app starts or reconnects so that it finds this device.
        /// </summary>
        public void Pair() => Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", Device);

        public void WaitConnected() => Assert.True(ConnectsWithin(20000), "The app did not connect to the scanner.");

        /// <summary>
        /// Takes the next queued connection and replaces the current one, so after a reconnect Send
        /// writes to the newest link; false if none arrives in time.
        /// </summary>
        public bool ConnectsWithin(int milliseconds) => accepted.TryTake(out connection, milliseconds);

        /// <summary>
        /// Each code ends with "\r", the terminator the app splits on.
        /// </summary>
        public void Send(string code) => connection.GetStream().Write(Encoding.UTF8.GetBytes(code + "\r"));

        /// <summary>
        /// Breaks the link: the connection is reset, as a lost Bluetooth link is.
        /// </summary>
        public void Drop()
        {
            connection.Client.Close(0);
        }
    }
}
