/*
 * Tests first-time profile setup, both typed by hand and taken from a scanned setup link, along
 * with each alert for a malformed link or an unusable logo. For the QR tests the link is encoded
 * into a greyscale PNG with ZXing and StbImageWriteSharp, and the file path is passed to the app
 * in AUTHENTICATOR_CAMERA_FRAME. Logos are served over loopback by LogoServer, an HttpListener run
 * on a background task. Parse calls the setup page's ParseQrResult directly and runs the phone
 * until its task completes, so link checks are tested without a scan. Results are read from the
 * stored profile, the main page tiles and phone.Alerts.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Authenticator.Models;
using Authenticator.ViewModels;
using Authenticator.Views;
using StbImageWriteSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Authenticator.Tests
{
    public class SetupTests
    {
        [Fact]
        public void ManualSetup_SavesTheTypedSeedAndTheMainPageShowsTokens()
        {
            using var phone = new Phone();

            // Typing this seed by hand should end on MainPage, with the seed stored on the current
            // profile.
            phone.SetUpByHand("QWERTY1234");

            Assert.IsType<MainPage>(phone.Shown);
            var stored = Factory.GetDatabase().GetCurrentProfile(Factory.GetSettings().CurrentProfileName);
            Assert.Equal("QWERTY1234", stored.RemoteSeed);
            Assert.True(App.InMainPage);
            // The default 6 x 6 grid gives 36 one-character tiles, and the default code has six
            // digits.
            Assert.Equal(36, Tokens.GridTiles().Count(tile => tile.Text.Length == 1));
            Assert.Matches("^[0-9]{6}$", Tokens.PinPassText());
        }

        [Fact]
        public void QrSetup_ScannedLinkSetsUpTheProfileAndTheMainPageShowsItsTokens()
        {
            using var server = new LogoServer();
            using var phone = new Phone();
            // Going by the checks below and the alert rows, rs is the seed, dt the device type, gs
            // the grid size, cl the code length, cc four colours and lu the logo url.
            var link = "https://localhost/setup?v=1&rs=SEEDSEED12&dt=android&gs=8&cl=8&cc=FF0000,00FF00,0000FF,FFFF00&lu="
                + Uri.EscapeDataString(server.Url + "logo.png");
            // The frame is passed as the path of the PNG that WriteQrFrame writes.
            Environment.SetEnvironmentVariable("AUTHENTICATOR_CAMERA_FRAME", WriteQrFrame(link));

            var setup = phone.WaitFor<ScanProfileStart>();
            phone.Click(setup, "Scan QR Code");
            var complete = phone.WaitFor<ScanProfileComplete>();
            var profile = Factory.GetProfile();
            // The test waits until the profile held by Factory has an Id other than 0, and only
            // then reads it back from the database.
            phone.RunUntil(() => profile.Id != 0);

            Assert.Contains(Phone.Tree(complete).OfType<Label>(), label => label.Text == profile.HardwareId);
            var stored = Factory.GetDatabase().GetCurrentProfile(profile.Name);
            Assert.Equal(("SEEDSEED12", ProfileType.QrCode, 8, 8, "FF0000,00FF00,0000FF,FFFF00"),
                (stored.RemoteSeed, stored.ProfileType, stored.PinGridMatrixSize, stored.PinPassRowSize, stored.CustomColors));
            // The logo must be stored as the base64 of exactly the bytes the server sent.
            Assert.Equal(server.Logo, Convert.FromBase64String(stored.CustomLogoImage));
            // The 100 x 20 logo is within every limit, so no alert is expected.
            Assert.Empty(phone.Alerts);

            phone.Click(complete, "Finish");

            Assert.IsType<MainPage>(phone.Shown);
            var tiles = Tokens.GridTiles();
            Assert.Equal(64, tiles.Count(tile => tile.Text.Length == 1));
            // The first tile takes the first colour in cc.
            Assert.Equal(Color.FromHex("#FF0000"), tiles[0].BackgroundColor);
            // With cl=8, codes have eight digits.
            Assert.Matches("^[0-9]{8}$", Tokens.PinPassText());
            Assert.Equal(stored.CustomLogoDescription, Factory.GetMainPageViewModel().LogoImageDescription);
        }

        [Fact]
        public void QrSetup_AddedProfilesCustomLogoTakesThePlaceOfTheNameShownBefore()
        {
            using var server = new LogoServer();
            using var phone = new Phone();
            phone.SetUpByHand();
            phone.Tap(phone.OpenSettings(), "Profiles");
            phone.Click(NavigationPage.GetTitleView(phone.WaitFor<ProfilesPage>()), "Add");
            // Two hand-made profiles come first, so the scanned one is the third, and before it
            // the profile name is visible.
            phone.SetUpByHand();
            var viewModel = Factory.GetMainPageViewModel();
            Assert.True(viewModel.IsProfileNameVisible);

            phone.Tap(phone.OpenSettings(), "Profiles");
            phone.Click(NavigationPage.GetTitleView(phone.WaitFor<ProfilesPage>()), "Add");
            Environment.SetEnvironmentVariable("AUTHENTICATOR_CAMERA_FRAME",
                WriteQrFrame("https://localhost/setup?v=1&rs=A&dt=android&lu=" + Uri.EscapeDataString(server.Url + "logo.png")));
            phone.Click(phone.WaitFor<ScanProfileStart>(), "Scan QR Code");
            var complete = phone.WaitFor<ScanProfileComplete>();
            // Finish is pressed only after the logo is stored, so the logo check cannot run ahead
            // of the download.
            phone.RunUntil(() => Factory.GetProfile().CustomLogoImage != null);
            phone.Click(complete, "Finish");

            Assert.Equal("Profile 3", Factory.GetProfile().Name);
            // Once the profile has a custom logo, the view model shows the logo and hides the
            // name.
            Assert.Equal((true, false), (viewModel.IsLogoVisible, viewModel.IsProfileNameVisible));
        }

        /// <summary>
        /// Each row fails a different check, from text that is not a URI through a missing query,
        /// version, seed and device type to a wrong device type, grid size 7, code length 5 and
        /// three colours where four are needed; the alert text must match exactly.
        /// </summary>
        [Theory]
        [InlineData("not a link", "The QR code provided was not valid. (System.UriFormatException)")]
        [InlineData("https://localhost/setup", "QR Code Url was not valid.")]
        [InlineData("https://localhost/setup?rs=A", "Invalid QR Code. No version number found.")]
        [InlineData("https://localhost/setup?v=2&rs=A&dt=android", "Invalid QR Code Version. Please Rescan.")]
        [InlineData("https://localhost/setup?v=1&dt=android", "No remote seed parameter found.")]
        [InlineData("https://localhost/setup?v=1&rs=A", "No device type parameter found.")]
        [InlineData("https://localhost/setup?v=1&rs=A&dt=ios", "QR Code generated was not for this type of device.")]
        [InlineData("https://localhost/setup?v=1&rs=A&dt=android&gs=7", "Invalid grid size.")]
        [InlineData("https://localhost/setup?v=1&rs=A&dt=android&cl=5", "Invalid code length.")]
        [InlineData("https://localhost/setup?v=1&rs=A&dt=android&cc=FF0000,00FF00,0000FF", "Invalid custom color length.")]
        public void BadLink_GivesItsAlertAndChangesNoProfile(string link, string alert)
        {
            using var phone = new Phone();

            // A refused link returns null and must leave no seed on the current profile and no
            // profile in the database.
            Assert.Null(Parse(phone, link));

            // Exactly one alert is expected, so checking must stop at the first problem.
            Assert.Equal(new[] { alert }, phone.Alerts);
            Assert.Null(Factory.GetProfile().RemoteSeed);
            Assert.Empty(Factory.GetDatabase().GetProfilesAsync().Result);
        }

        /// <summary>
        /// Every bad logo must still give a profile with seed A, but with a warning and no custom
        /// logo. The ftp row is a full URL, and the others are file names on LogoServer;
        /// missing.png gets a 404.
        /// </summary>
        [Theory]
        [InlineData("big.png", "Custom logo is greater than 32k in size. Default logo will be used instead.")]
        [InlineData("wide.png", "Custom Logo width is greater than 900px. Default logo will be used instead.")]
        [InlineData("tall.png", "Custom Logo height is greater than 212px. Default logo will be used instead.")]
        [InlineData("missing.png", "Custom Logo could not be downloaded. Default logo will be used instead.")]
        [InlineData("ftp://127.0.0.1/logo.png", "Unsupported custom logo url scheme. Default logo will be used instead.")]
        public void BadLogo_GivesItsAlertAndTheDefaultLogo(string logo, string alert)
        {
            using var server = new LogoServer();
            using var phone = new Phone();

            // A logo containing a colon is used as a full URL; anything else is appended to the
            // server's address.
            var values = Parse(phone, "https://localhost/setup?v=1&rs=A&dt=android&lu=" + Uri.EscapeDataString(logo.Contains(':') ? logo : server.Url + logo));
            // The update returns a task, and the phone is run until that task completes before
            // anything is checked.
            var update = new ScanProfileViewModel(values).UpdateProfileFromValues();
            phone.RunUntil(() => update.IsCompleted);

            Assert.Equal(new[] { alert }, phone.Alerts);
            Assert.Null(Factory.GetProfile().CustomLogoImage);
            Assert.Equal("A", Factory.GetProfile().RemoteSeed);
        }

        /// <summary>
        /// Calls ParseQrResult on the setup page through Phone.Invoke and runs the phone until the
        /// returned task completes; the cast needs that method to return
        /// Task&lt;NameValueCollection&gt;.
        /// </summary>
        static NameValueCollection Parse(Phone phone, string link)
        {
            var setup = phone.WaitFor<ScanProfileStart>();
            var parsing = (Task<NameValueCollection>)Phone.Invoke(setup, "ParseQrResult", link);
            phone.RunUntil(() => parsing.IsCompleted);
            return parsing.Result;
        }

        /// <summary>
        /// A camera frame that shows the QR code of the text.
        /// </summary>
        static string WriteQrFrame(string text)
        {
            // The text is encoded into a BitMatrix requested at 400 x 400, in which true cells are
            // dark modules.
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 400, 400);
            // One greyscale byte per pixel, row by row, so pixel (x, y) is at index y * Width + x.
            var pixels = new byte[matrix.Width * matrix.Height];
            for (var y = 0; y < matrix.Height; y++)
                for (var x = 0; x < matrix.Width; x++)
                    pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;

            // A new GUID in the name keeps frames from different tests apart in the shared temp
            // folder.
            var path = Path.Combine(Path.GetTempPath(), "authenticator-frame-" + Guid.NewGuid().ToString("N") + ".png");
            // The using declaration closes the file when the method returns, after WritePng has
            // filled it.
            using var file = File.Create(path);
            new ImageWriter().WritePng(pixels, matrix.Width, matrix.Height, ColorComponents.Grey, file);
            return path;
        }

        /// <summary>
        /// Builds a greyscale PNG of the given size with every pixel 0; only its dimensions and
        /// length matter to the logo checks.
        /// </summary>
        static byte[] Png(int width, int height)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(new byte[width * height], width, height, ColorComponents.Grey, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Serves logos on loopback: logo.png (100x20), wide.png (901x20), tall.png (100x213) and
        /// big.png (over 32k).
        /// </summary>
        sealed class LogoServer : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();

            public LogoServer()
            {
                // Binding a TcpListener to port 0 lets the OS pick a free loopback port, which is
                // read and then released so the HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Serving runs on a thread-pool task so that the constructor returns once the
                // listener has started.
                Task.Run(Serve);
            }

            public string Url { get; }

            /// <summary>
            /// logo.png is made once, so a test can compare the stored logo with exactly the bytes
            /// that were served.
            /// </summary>
            public byte[] Logo { get; } = Png(100, 20);

            async Task Serve()
            {
                // Requests are handled one at a time while the listener is listening.
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // wide and tall are each one pixel past the 900 and 212 pixel limits, big is
                    // 40000 zero bytes, which is over 32k, and any other path gets null.
                    var body = context.Request.Url.AbsolutePath switch
                    {
                        "/logo.png" => Logo,
                        "/wide.png" => Png(901, 20),
                        "/tall.png" => Png(100, 213),
                        "/big.png" => new byte[40000],
                        _ => null
                    };
                    // A null body means a 404 with nothing written, which is what produces the
                    // download alert for missing.png.
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                        await context.Response.OutputStream.WriteAsync(body);
                    // Closing the response sends it on to the client.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                // Closing the listener ends the serve loop's listening condition.
                _listener.Close();
            }
        }
    }
}
