/*
 * Checks the first start in two ways. In process, through Phone, the database file and the setup
 * page with its manual choice must appear while no profile exists yet. As a separate dotnet
 * process running PhoneHost.dll against an empty data folder, the setup and then Tokens screens
 * must be announced on standard output.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Authenticator.CustomControls;
using Authenticator.ViewModels;
using Authenticator.Views;
using Xunit;

namespace Authenticator.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStart_CreatesTheDatabaseAndShowsSetupWithManualChoice()
        {
            using var phone = new Phone();

            Assert.True(File.Exists(Path.Combine(phone.DataDir, Database.FileName)));
            var setup = phone.WaitFor<ScanProfileStart>();
            Assert.True(((ScanProfileViewModel)setup.BindingContext).ShowManual);
            Assert.True(Phone.Tree(setup).OfType<LinkButton>().Single(b => b.Text == "Manual Setup").IsVisible);
            Assert.Empty(Factory.GetDatabase().GetProfilesAsync().Result);
            Assert.True(Factory.GetProfile().IsDefaultProfile());
            Assert.False(App.InMainPage);
        }

        [Fact]
        public void StartCommand_ShowsSetupPageOnAnEmptyDataFolder()
        {
            // A new folder under the temp path, so the child process starts with no database.
            var dataDir = Path.Combine(Path.GetTempPath(), "authenticator-start-" + System.Guid.NewGuid().ToString("N"));
            // PhoneHost.dll is expected beside the assembly that contains PhoneHost.Screen.
            var host = Path.Combine(Path.GetDirectoryName(typeof(PhoneHost.Screen).Assembly.Location), "PhoneHost.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["AUTHENTICATOR_DATA_DIR"] = dataDir;

            using var process = Process.Start(start);
            var output = "";
            // Output is read line by line until the setup screen is announced, and a null line
            // fails the test because the process ended first.
            while (!output.Contains("[screen] Authenticator Setup"))
            {
                var line = process.StandardOutput.ReadLine();
                Assert.NotNull(line);
                output += line + "\n";
            }
            // An empty input line is expected to move past setup, after which the process must
            // exit within 20 seconds, having reached the Tokens screen.
            process.StandardInput.WriteLine();
            Assert.True(process.WaitForExit(20000));

            Assert.Contains("[screen] Tokens", output);
            Assert.True(File.Exists(Path.Combine(dataDir, Database.FileName)));
            Directory.Delete(dataDir, true);
        }
    }
}
