using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Authenticator;
using Authenticator.Interfaces;
using PhoneHost;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Authenticator.Tests
{
    /// <summary>
    /// The app on the phone stand-in host, started as the host's start does, on a data folder of
    /// its own. The test's thread is the phone's main thread.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _output = new StringWriter();

        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "authenticator-test-" + Guid.NewGuid().ToString("N"));
        public List<string> Alerts { get; } = new List<string>();
        public MainLoop Loop { get; private set; }
        public App App { get; private set; }

        public Phone()
        {
            Environment.SetEnvironmentVariable("AUTHENTICATOR_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("AUTHENTICATOR_FINGERPRINT", null);
            Environment.SetEnvironmentVariable("AUTHENTICATOR_CAMERA", null);
            Environment.SetEnvironmentVariable("AUTHENTICATOR_CAMERA_FRAME", null);
            Console.SetOut(TextWriter.Synchronized(_output));
            Start();
        }

        /// <summary>
        /// Starts the app again, as a new process would: nothing is kept but the data folder.
        /// </summary>
        public void Start()
        {
            Loop?.Quit();
            foreach (var field in typeof(Factory).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                field.SetValue(null, null);
            App.InMainPage = false;
            App.LastSleepTime = null;
            App.DisplayScreenWidth = 360;
            App.DisplayScreenHeight = 640;
            App.DisplayScaleFactor = 3;

            Loop = PhoneHost.Platform.Init();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) => Alerts.Add(alert.Message));
            App = new App();
            App.SendStart();
            Screen.Show(App);
        }

        /// <summary>
        /// What the app and the phone wrote to the console.
        /// </summary>
        public string Output => _output.ToString();

        public PlatformService Platform => (PlatformService)DependencyService.Get<IPlatformService>();

        public NavigationPage Navigation => (NavigationPage)App.MainPage;

        public Page Shown => Navigation.CurrentPage;

        /// <summary>
        /// Runs the phone's main loop until the condition holds.
        /// </summary>
        public void RunUntil(Func<bool> condition, double seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The phone did not get there in time.");
                Loop.RunOne(TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>
        /// Runs the main loop for a while, for work that shows no sign of its end.
        /// </summary>
        public void Run(double seconds = 0.3)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
                Loop.RunOne(TimeSpan.FromMilliseconds(20));
        }

        /// <summary>
        /// Waits until the page is shown and the work of its appearing is done.
        /// </summary>
        public T WaitFor<T>() where T : Page
        {
            RunUntil(() => Shown is T);
            Run(0.1);
            return (T)Shown;
        }

        /// <summary>
        /// The first start's setup, by hand: Manual Setup, then the seed on the Remote Seed page.
        /// Ends on the main page with tokens shown.
        /// </summary>
        public void SetUpByHand(string seed = "ABCDE12345")
        {
            var setup = WaitFor<Views.ScanProfileStart>();
            Click(setup, "Manual Setup");
            var settings = WaitFor<Views.SettingsPage>();
            Tap(settings, "Remote Seed");
            var seedPage = WaitFor<Views.ProfileRemoteSeedPage>();
            seedPage.FindByName<Entry>("RemoteSeedEntry").Text = seed;
            Back();
            Back();
        }

        /// <summary>
        /// The main page's settings button.
        /// </summary>
        public Views.SettingsPage OpenSettings()
        {
            var button = Tree(NavigationPage.GetTitleView(Factory.GetMainPage())).OfType<ImageButton>().Single();
            ((IButtonController)button).SendClicked();
            return WaitFor<Views.SettingsPage>();
        }

        public void Back()
        {
            var page = Shown;
            Navigation.PopAsync();
            RunUntil(() => Shown != page);
            Run(0.1);
        }

        /// <summary>
        /// Taps the table cell that shows the text.
        /// </summary>
        public void Tap(Page page, string text)
        {
            var cell = Tree(page).OfType<Cell>().First(c => Tree(c).Any(e => HasText(e, text)));
            typeof(Cell).GetMethod("OnTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cell, null);
            Run(0.1);
        }

        public void Click(object root, string text)
        {
            var button = Tree(root).OfType<Button>().First(b => b.Text == text);
            ((IButtonController)button).SendClicked();
            Run(0.1);
        }

        /// <summary>
        /// The switch in the table cell that shows the text.
        /// </summary>
        public Switch SwitchOf(Page page, string text)
        {
            return Tree(page).OfType<Cell>().Where(c => Tree(c).Any(e => HasText(e, text))).SelectMany(Tree).OfType<Switch>().First();
        }

        public static bool HasText(object element, string text)
        {
            return element is Label label && label.Text == text || element is Button button && button.Text == text;
        }

        /// <summary>
        /// The element and every element under it, table cells included.
        /// </summary>
        public static IEnumerable<object> Tree(object node)
        {
            if (node == null)
                yield break;
            yield return node;

            IEnumerable<object> children;
            switch (node)
            {
                case TableView table: children = table.Root.SelectMany(section => section); break;
                case ViewCell cell: children = new[] { cell.View }; break;
                case ContentPage page: children = new[] { page.Content }; break;
                case ContentView view: children = new[] { view.Content }; break;
                case ScrollView scroll: children = new[] { scroll.Content }; break;
                case Layout<View> layout: children = layout.Children; break;
                default: children = Array.Empty<object>(); break;
            }
            foreach (var child in children)
                foreach (var element in Tree(child))
                    yield return element;
        }

        public static object Invoke(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        public void Dispose()
        {
            Loop.Quit();
            Run(0.1);
            Console.SetOut(_console);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
