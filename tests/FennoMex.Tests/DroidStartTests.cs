using System.IO;
using Android.Host;
using FennoMex.Common;
using FennoMex.Droid;
using Xunit;

namespace FennoMex.Tests
{
    /// <summary>
    /// The app as the device runs it: splash, login screen, settings. Each test has its own temp HOME
    /// (LocalApplicationData, where the app's Environment.txt lives) and no service.
    /// </summary>
    [Collection("Global")]
    public class DroidStartTests : TempHome
    {
        [Fact]
        public void StartShowsSplashThenLoginScreen()
        {
            var device = Device.Start(typeof(SplashActivity).Assembly);
            Assert.Contains("SplashActivity", device.Execute("screen"));
            device.WaitIdle();

            var screen = device.Execute("screen");
            Assert.IsType<MainActivity>(device.CurrentActivity);
            foreach (var view in new[] { "txtUsername EditText", "txtPassword EditText", "btnLogin Button", "btnSettings Button" })
                Assert.Contains(view, screen);
            // The manifest's theme (AppTheme, the id SplashActivity sets) picks the login screen's drawables.
            Assert.Contains("image=enrol_logo2", screen);
            Assert.Equal(2131689707, Resource.Style.AppTheme);
            // Without Environment.txt the app keeps its built-in service address.
            Assert.Equal("WELLEREX", AppConstants.Environment);
            Assert.Empty(device.UncaughtExceptions);
        }

        [Fact]
        public void SettingsAreSavedAndReadBackByTheLoginScreen()
        {
            var device = StartAtLogin();
            device.Execute("tap btnSettings");
            device.WaitIdle();
            Assert.Contains("https://enrolment-service.example/EnrolmentAppService/api/", device.Execute("screen"));

            // An empty address is refused and nothing is written.
            device.Execute("type txtServiceUrl  ");
            device.Execute("tap btnSave");
            Assert.Contains("Please enter the service address", device.Execute("screen"));
            Assert.False(File.Exists(AppConstants.fileName));
            device.Execute("press OK");

            device.Execute("type txtServiceUrl http://127.0.0.1:5080/api/");
            device.Execute("type txtEnvironment TEST");
            device.Execute("tap btnSave");
            device.WaitIdle();
            Assert.IsType<MainActivity>(device.CurrentActivity);
            Assert.Equal("http://127.0.0.1:5080/api/|TEST", File.ReadAllText(AppConstants.fileName));

            // A fresh start of the app reads them back.
            (AppConstants.ServiceURL, AppConstants.Environment) = (null, null);
            device = StartAtLogin();
            Assert.Equal(("http://127.0.0.1:5080/api/", "TEST"), (AppConstants.ServiceURL, AppConstants.Environment));
            device.Execute("tap btnSettings");
            device.WaitIdle();
            Assert.Contains("text=\"http://127.0.0.1:5080/api/\"", device.Execute("screen"));
        }
    }
}
