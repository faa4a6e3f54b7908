// Part of the phone stand-in host: the services that Xamarin.Forms asks of the Android platform,
// for a phone that draws nothing. Main-thread work and timers run on the MainLoop; named font
// sizes are Android's defaults; the phone's own theme is light.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Authenticator;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class Platform : IPlatformServices
    {
        // Page.AlertSignalName, the message that asks the platform to show an alert.
        const string AlertSignalName = "Xamarin.SendAlert";
        static readonly object AlertAnswerer = new object();

        readonly MainLoop _loop;

        public Platform(MainLoop loop)
        {
            _loop = loop;
        }

        /// <summary>
        /// Makes the calling thread the phone's main thread and hands Xamarin.Forms the platform
        /// and the screen of App.DisplayScreenWidth/Height at App.DisplayScaleFactor. Alerts are
        /// written to the console and answered with their accept button.
        /// </summary>
        public static MainLoop Init()
        {
            var loop = new MainLoop();
            Device.PlatformServices = new Platform(loop);
            Device.Info = new ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<Authenticator.Interfaces.IPlatformService, PlatformService>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertAnswerer, AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertAnswerer, AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message}");
                alert.SetResult(true);
            });
            return loop;
        }

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(_ => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!_loop.Running)
                    timer.Dispose();
                else
                    _loop.Post(__ => { if (!callback()) timer.Dispose(); }, null);
            }, null, interval, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[phone] open {uri}");

        public void QuitApplication() => _loop.Quit();

        // Nothing is drawn, so views have no size of their own and nothing is animated.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Ticker CreateTicker() => throw new NotSupportedException("The stand-in phone draws no animation.");

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("The stand-in phone loads no images.");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in phone has no isolated storage.");

        class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(App.DisplayScreenWidth * App.DisplayScaleFactor, App.DisplayScreenHeight * App.DisplayScaleFactor);

            public override Size ScaledScreenSize => new Size(App.DisplayScreenWidth, App.DisplayScreenHeight);

            public override double ScalingFactor => App.DisplayScaleFactor;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
