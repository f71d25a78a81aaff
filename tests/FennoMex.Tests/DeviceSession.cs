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
    /// One run of the app as an officer uses it: the service stand-in in this process, a temp HOME whose
    /// Environment.txt points the app at it, and the device started at the login screen.
    /// </summary>
    public sealed class DeviceSession : IAsyncDisposable
    {
        public const string Admin = "admin@ralmefen.example", AdminPw = "Tiger#Lamp42", Officer = "officer@ralmefen.example",
            OfficerPw = "Crane@Pond73", Blocked = "blocked@ralmefen.example", BlockedPw = "Blue$Heron58";

        readonly string oldHome = Environment.GetEnvironmentVariable("HOME"), oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string oldFile = AppConstants.fileName;
        public string Home { get; } = Directory.CreateTempSubdirectory("fennomex-e2e-").FullName;
        public Svc.EnrolmentServer Server { get; private set; }
        public Device Device { get; private set; }

        public static async Task<DeviceSession> StartAsync()
        {
            var s = new DeviceSession();
            Environment.SetEnvironmentVariable("HOME", s.Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(s.Home, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(s.Home, ".local", "share"));
            AppConstants.fileName = Path.Combine(s.Home, ".local", "share", "Environment.txt");
            s.Server = await Svc.EnrolmentServer.StartAsync();
            File.WriteAllText(AppConstants.fileName, s.Server.BaseUrl + "|TEST");
            s.Device = Device.Start(typeof(SplashActivity).Assembly);
            s.Device.WaitIdle();
            Assert.IsType<MainActivity>(s.Device.CurrentActivity);
            return s;
        }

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

        /// <summary>A made picture file in this run's folder.</summary>
        public string File_(Func<string, string> make) => make(Home);

        /// <summary>Password, then the given photo, as the login screen asks.</summary>
        public string Login(string email, string password, string photo) =>
            Run($"type txtUsername {email}", $"type txtPassword {password}", $"camera {photo}", "tap btnLogin");

        public async ValueTask DisposeAsync()
        {
            Device.Reset();
            await Server.DisposeAsync();
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            AppConstants.fileName = oldFile;
            Shared.CurrentUser = null;
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
