// Stand-in for the Xamarin.Essentials calls the app makes. The served package only throws off a
// phone, so the work is done here: main-thread dispatch through Xamarin.Forms, the camera
// permission from the environment variable AUTHENTICATOR_CAMERA (the user's answer to the
// permission prompt: Granted, the default, or Denied), version and build from the app's assembly,
// and the app-settings call written to the console.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Device.InvokeOnMainThreadAsync(funcTask);
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        static PermissionStatus _camera = PermissionStatus.Unknown;

        public class Camera
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Camera
        {
            return Task.FromResult(_camera);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Camera
        {
            var answer = Environment.GetEnvironmentVariable("AUTHENTICATOR_CAMERA");
            _camera = string.IsNullOrEmpty(answer) ? PermissionStatus.Granted : Enum.Parse<PermissionStatus>(answer, true);
            return Task.FromResult(_camera);
        }
    }

    public static class AppInfo
    {
        static Version AppVersion => Application.Current.GetType().Assembly.GetName().Version;

        public static string VersionString => AppVersion.ToString(3);

        public static string BuildString => AppVersion.Revision.ToString();

        public static void ShowSettingsUI()
        {
            Console.WriteLine("[AppInfo] app settings shown");
        }
    }
}
