using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using FormsConsole;
using IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SYSAREN.Mobile;
using WebApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYSAREN.Mobile.Tests
{
    /// <summary>
    /// One stand-in server and one stand-in platform for the whole run (the app's container is
    /// process-wide); each test starts the app on them as the console head does.
    /// </summary>
    public static class TestApp
    {
        static readonly object s_lock = new object();
        static ConsolePlatform s_platform;
        static WebApplication s_server;

        public static ConsolePlatform Platform => Init().platform;
        public static Store Store => Init().server.Services.GetRequiredService<Store>();
        public static string UriBase { get; private set; }

        static (ConsolePlatform platform, WebApplication server) Init()
        {
            lock (s_lock)
            {
                if (s_platform == null)
                {
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    UriBase = $"http://localhost:{port}/";
                    s_server = StandInServer.Create(new[] { "--urls", $"http://localhost:{port}" });
                    s_server.StartAsync().GetAwaiter().GetResult();
                    Environment.SetEnvironmentVariable("SYSAREN_URI_BASE", UriBase);

                    // As Program.cs does.
                    s_platform = ConsolePlatform.Init(ErrorHandler.HandleException);
                    DependencyService.Register<IBrowser, ConsoleBrowser>();
                }
                return (s_platform, s_server);
            }
        }

        /// <summary>
        /// Starts the app with no stored account and waits for the login options.
        /// </summary>
        public static string StartSignedOut()
        {
            SecureStorage.RemoveAll();
            Platform.Start(() => new App());
            return WaitFor("Log in with Google");
        }

        /// <summary>
        /// Starts the app signed out, signs in with Google and shows the tab.
        /// </summary>
        public static string StartSignedIn(string tab = "Profile")
        {
            StartSignedOut();
            Tap("Log in with Google");
            WaitFor("tabs: [1]");
            return Tap(tab);
        }

        /// <summary>
        /// Waits for the text, then for the work it set off to settle.
        /// </summary>
        public static string WaitFor(string text)
        {
            Platform.WaitFor(text);
            Platform.WaitIdle();
            return Platform.Screen();
        }

        /// <summary>
        /// The number of the first usable element whose line contains the text.
        /// </summary>
        public static int Number(string text, int skip = 0)
        {
            var screen = Platform.Screen();
            var line = screen.Split('\n').Where(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]")).Skip(skip).FirstOrDefault();
            Assert.True(line != null, $"no usable element with \"{text}\" on:\n{screen}");
            // The last number before the text: a line of tabs holds several.
            var before = line.Substring(0, line.IndexOf(text) + 1);
            return int.Parse(Regex.Matches(before, @"\[(\d+)\]").Last().Groups[1].Value);
        }

        /// <summary>
        /// The number of the check box on the row that shows the text.
        /// </summary>
        public static int CheckBoxOf(string text)
        {
            var lines = Platform.Screen().Split('\n').ToList();
            var row = lines.FindIndex(l => l.Trim() == text);
            var box = lines.FindLastIndex(Math.Max(row, 0), l => l.Contains("(check box)"));
            Assert.True(row > 0 && box >= 0, $"no check box for \"{text}\"");
            return int.Parse(Regex.Match(lines[box], @"\[(\d+)\]").Groups[1].Value);
        }

        public static string Do(string command)
        {
            var error = Platform.Execute(command);
            Assert.True(error == null, $"{command}: {error}\n{Platform.Screen()}");
            Platform.WaitIdle();
            return Platform.Screen();
        }

        public static string Tap(string text, int skip = 0) => Do($"tap {Number(text, skip)}");

        public static string Type(string text, string value) => Do($"type {Number(text)} {value}");

        /// <summary>
        /// What the device stand-in prints (browser, clipboard) while the action runs.
        /// </summary>
        public static string ConsoleOutput(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString();
        }
    }
}
