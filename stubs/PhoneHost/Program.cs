// The start of the phone stand-in host: what the Android activity does for the app. It draws no
// page; the console shows the title of each page the app shows, and its alerts.
using System;
using System.Threading;
using Authenticator;

namespace PhoneHost
{
    class Program
    {
        static void Main()
        {
            App.DisplayScreenWidth = 360;
            App.DisplayScreenHeight = 640;
            App.DisplayScaleFactor = 3;
            var loop = Platform.Init();

            var app = new App();
            app.SendStart();
            Screen.Show(app);

            new Thread(() =>
            {
                Console.ReadLine();
                loop.Post(_ => app.SendSleep(), null);
                // The app saves its state on the main thread after sleep.
                Thread.Sleep(1000);
                loop.Quit();
            }) { IsBackground = true }.Start();

            Console.WriteLine("Press Enter to send the app to sleep and stop.");
            loop.Run();
        }
    }
}
