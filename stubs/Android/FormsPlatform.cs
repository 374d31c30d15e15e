// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsAppCompatActivity): the
// platform services, alerts, the main thread and the presenting of pages that Android's
// renderers do.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object AlertSubscriber = new object();

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            // This stub prints each alert and answers it at once with true when an accept button
            // is given, unlike Android, which shows a dialog and waits for the user's choice.
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[Alert] {alert.Title}: {alert.Message}");
                alert.SetResult(alert.Accept != null);
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The app's one main thread: runs posted work in order and counts running async void
    /// calls, so that the phone knows when the app is idle.
    /// </summary>
    public sealed class MainLooper : SynchronizationContext
    {
        public static readonly MainLooper Instance = new MainLooper();

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly object _lock = new object();
        private readonly Thread _thread;
        private int _pending;

        internal Action AfterEachItem { get; set; }

        private MainLooper()
        {
            _thread = new Thread(Loop) { Name = "main", IsBackground = true };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                // An exception here is not caught: the app crashes as it would on a phone.
                work();
                AfterEachItem?.Invoke();
                Done();
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Started();
            _queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var sent = new ManualResetEventSlim())
            {
                Post(_ => { d(state); sent.Set(); }, null);
                sent.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Started();

        public override void OperationCompleted() => Done();

        /// <summary>Blocks until no work is queued and no async void call is running.</summary>
        public void WaitIdle()
        {
            lock (_lock)
                while (_pending > 0)
                    Monitor.Wait(_lock);
        }

        private void Started()
        {
            lock (_lock)
                _pending++;
        }

        private void Done()
        {
            lock (_lock)
                if (--_pending == 0)
                    Monitor.PulseAll(_lock);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>The page on the screen.</summary>
        public static Page ShownPage { get; private set; }

        protected void LoadApplication(Application application)
        {
            application.MainPage.IsPlatformEnabled = true;
            MainLooper.Instance.AfterEachItem = Present;
            application.SendStart();
            Present();
        }

        /// <summary>
        /// Shows the page that the Shell's current tab and navigation stack name, as the
        /// renderers do when either changes.
        /// </summary>
        private static void Present()
        {
            Page page = Application.Current.MainPage;
            if (page is Shell shell && shell.CurrentItem?.CurrentItem is ShellSection section)
                page = section.Stack.Count > 1 ? section.Stack[section.Stack.Count - 1] : ((IShellContentController)section.CurrentItem).GetOrCreateContent();

            if (page == ShownPage)
                return;

            ShownPage?.SendDisappearing();
            ShownPage = page;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub gives an empty dictionary, unlike Android's provider, which fills the
        /// Device.Styles entries.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainLooper.Instance.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This stub always reports the light theme, unlike Android, which follows the phone's
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Instance.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public Ticker CreateTicker() => new NoTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(input)))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Large => 22,
            _ => 16
        };

        public Color GetNamedColor(string name) => Color.Default;

        // The app loads no image from the web, keeps nothing in isolated storage and opens no link.
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// This stub takes the constraints as the size, unlike Android, which measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(widthConstraint, heightConstraint));

        private class NoTicker : Ticker
        {
            // Nothing is drawn, so animations have no frames to tick.
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
