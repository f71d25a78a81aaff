using System;
using System.IO;
using System.Threading.Tasks;
using Android.Host;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.Droid;
using Xunit;
using Svc = EnrolmentAppService;

namespace FennoMex.Tests
{
    /// <summary>
    /// A temp HOME (LocalApplicationData, where the app keeps its Environment.txt) for one test; Dispose switches the
    /// device off and puts back the globals it changed.
    /// </summary>
    public class TempHome : IDisposable
    {
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME"), oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string oldFile = AppConstants.fileName, oldUrl = AppConstants.ServiceURL, oldEnvironment = AppConstants.Environment;
        public string Home { get; } = Directory.CreateTempSubdirectory("fennomex-").FullName;

        public TempHome()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            AppConstants.fileName = Path.Combine(Home, ".local", "share", "Environment.txt");
        }

        /// <summary>Starts the app on the device and waits for its login screen.</summary>
        public static Device StartAtLogin()
        {
            var device = Device.Start(typeof(SplashActivity).Assembly);
            device.WaitIdle();
            Assert.IsType<MainActivity>(device.CurrentActivity);
            return device;
        }

        public void Dispose()
        {
            Device.Reset();
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            (AppConstants.fileName, AppConstants.ServiceURL, AppConstants.Environment) = (oldFile, oldUrl, oldEnvironment);
            Shared.CurrentUser = null;
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// One run of the app as an officer uses it: the service stand-in in this process, a temp HOME whose
    /// Environment.txt points the app at it, and the device started at the login screen.
    /// </summary>
    public sealed class DeviceSession : TempHome, IAsyncDisposable
    {
        public const string Admin = "admin@ralmefen.example", AdminPw = "Tiger#Lamp42", Officer = "officer@ralmefen.example",
            OfficerPw = "Crane@Pond73", Blocked = "blocked@ralmefen.example", BlockedPw = "Blue$Heron58";

        public Svc.EnrolmentServer Server { get; private set; }
        public Device Device { get; private set; }

        public static async Task<DeviceSession> StartAsync()
        {
            var s = new DeviceSession();
            s.Server = await Svc.EnrolmentServer.StartAsync();
            Directory.CreateDirectory(Path.GetDirectoryName(AppConstants.fileName));
            File.WriteAllText(AppConstants.fileName, s.Server.BaseUrl + "|TEST");
            s.Device = StartAtLogin();
            return s;
        }

        /// <summary>Asserts that the screen shows the dialog.</summary>
        public static void Dialog(string screen, string title, string message) =>
            Assert.Contains($"Dialog: \"{title}\" message=\"{message}\"", screen);

        /// <summary>Runs console commands in turn, waiting until the app is idle after each; returns the last screen.</summary>
        public string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                var answer = Device.Execute(command);
                foreach (var refusal in new[] { "no view", "no such", "has no", "there is no", "no dialog", "no list", "a dialog is open", "crashed", "unknown command" })
                    Assert.False(answer.Contains(refusal), $"{command}: {answer}");
                Device.WaitIdle(TimeSpan.FromSeconds(90));
            }
            return Device.Execute("screen");
        }

        /// <summary>Password, then the given photo, as the login screen asks.</summary>
        public string Login(string email, string password, string photo) =>
            Run($"type txtUsername {email}", $"type txtPassword {password}", $"camera {photo}", "tap btnLogin");

        public string Logout() => Run("tap btnLogout", "press Yes");

        public async ValueTask DisposeAsync()
        {
            Device.Reset();
            await Server.DisposeAsync();
            Dispose();
        }
    }
}
