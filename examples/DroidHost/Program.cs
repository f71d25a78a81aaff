// Starts the app's MainLauncher activity (SplashActivity) on the device stand-in and reads the
// device's console commands (screen, tap ID, type ID TEXT, press BUTTON, back, wait, quit, ...) from stdin.
using System;

var device = Android.Host.Device.Start(typeof(FennoMex.Droid.SplashActivity).Assembly);
device.RunConsole(Console.In, Console.Out);
