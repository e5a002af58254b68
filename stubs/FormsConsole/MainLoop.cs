// Stand-in for the phone's screen and the Xamarin.Forms platform (a renderer): the main (UI) loop on its own
// thread with a SynchronizationContext, and the platform services Xamarin.Forms asks a platform for.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsConsole
{
    /// <summary>The main loop: one thread that runs posted work in order; awaits on it come back to it.</summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly object _lock = new object();
        readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        bool _running;
        long _lastActivity = Environment.TickCount64;

        public Action<Exception> OnError;
        public Action AfterWork; // runs after each piece of work (the platform syncs the shown pages there)

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "FormsConsole main loop" };
            _thread.Start();
            HttpTracker.Start(this);
        }

        public bool IsLoopThread => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state));
                Monitor.Pulse(_lock);
            }
        }

        public void Post(Action a) => Post(_ => a(), null);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public T Invoke<T>(Func<T> f)
        {
            if (IsLoopThread) return f();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void MarkActivity() => Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);

        /// <summary>Waits until no work ran for quietMs (and no HTTP request is in flight), at most capMs.</summary>
        public void WaitIdle(int quietMs = 300, int capMs = 15000)
        {
            if (IsLoopThread) return;
            var deadline = Environment.TickCount64 + capMs;
            while (Environment.TickCount64 < deadline)
            {
                lock (_lock)
                {
                    if (_queue.Count == 0 && !_running && HttpTracker.InFlight <= 0 &&
                        Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= quietMs)
                        return;
                }
                Thread.Sleep(20);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback d, object state) work;
                lock (_lock)
                {
                    while (_queue.Count == 0) Monitor.Wait(_lock);
                    work = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    Guard(() => work.d(work.state));
                    if (AfterWork != null) Guard(AfterWork);
                }
                finally
                {
                    lock (_lock) _running = false;
                    MarkActivity();
                }
            }
        }

        /// <summary>Runs a on the loop; an exception that escapes goes to OnError, as a platform's crash handler.</summary>
        public void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Report(e); }
        }

        public void Report(Exception e)
        {
            try
            {
                if (OnError != null) OnError(e);
                else Console.Error.WriteLine("Unhandled exception on the main loop: " + e);
            }
            catch (Exception inner)
            {
                Console.Error.WriteLine("The error handler threw: " + inner + "\nwhile handling: " + e);
            }
        }
    }

    /// <summary>Counts HTTP requests in flight (through the runtime's HttpClient diagnostics), so WaitIdle waits for them.</summary>
    sealed class HttpTracker : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int s_inFlight;
        static bool s_started;
        readonly MainLoop _loop;
        HttpTracker(MainLoop loop) => _loop = loop;
        public static int InFlight => Volatile.Read(ref s_inFlight);

        public static void Start(MainLoop loop)
        {
            if (s_started) return;
            s_started = true;
            DiagnosticListener.AllListeners.Subscribe(new HttpTracker(loop));
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref s_inFlight);
            else if (e.Key == "System.Net.Http.Response")
            {
                Interlocked.Decrement(ref s_inFlight);
                _loop.MarkActivity(); // its continuation is about to be posted to the loop
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>What Xamarin.Forms asks of a platform (Device.PlatformServices).</summary>
    sealed class ConsolePlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;
        static readonly HashSet<Timer> s_timers = new HashSet<Timer>(); // keeps running timers alive
        public ConsolePlatformServices(MainLoop loop) => _loop = loop;

        public bool IsInvokeRequired => !_loop.IsLoopThread;
        /// <summary>
        /// Always Android, whatever the host.
        /// </summary>
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light, unlike a phone, which reports the theme the user picked.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);
        public Ticker CreateTicker() => new LoopTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Fixed sizes that ignore targetElementType and useOldSizes, unlike Android, where the
        /// answer depends on them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Caption => 12, NamedSize.Medium => 16, NamedSize.Body => 16,
            NamedSize.Subtitle => 16, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var http = new HttpClient())
            {
                var bytes = await http.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false);
                return new MemoryStream(bytes);
            }
        }

        /// <summary>
        /// Any caller gets NotSupportedException, where a phone returns the app's isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no image cache here");
        /// <summary>
        /// Only prints the URI, where a phone hands it to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Out.WriteLine("(opened in the browser: " + uri + ")");
        public void QuitApplication() => Console.Out.WriteLine("(the app asked to quit)");
        /// <summary>
        /// Always zero by zero, as no native control is measured, unlike a renderer, which measures
        /// its control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (s_timers) { s_timers.Remove(timer); timer.Dispose(); }
                }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (s_timers) s_timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Animation clock: signals on the loop about 60 times a second while animations run.</summary>
        sealed class LoopTicker : Ticker
        {
            readonly MainLoop _loop;
            Timer _timer;
            public LoopTicker(MainLoop loop) => _loop = loop;
            protected override void EnableTimer() =>
                _timer = new Timer(_ => _loop.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>The screen's size: a common Android phone.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Orientation stays portrait and the sizes are fixed, where a real DeviceInfo follows
        /// rotation.
        /// </summary>
        public PhoneInfo() => CurrentOrientation = DeviceOrientation.Portrait;
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411.4, 731.4);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>System styles a platform provides; none here.</summary>
    sealed class ConsoleSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the system styles that Device.Styles names find no value here,
        /// unlike a phone's platform, which supplies them.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
