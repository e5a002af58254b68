// Stand-in for the App Center SDK, which no registry here serves: only the members the app calls.
// Nothing is sent anywhere; errors reported through Crashes.TrackError are written to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class Crashes
    {
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Console.Error.WriteLine($"[crash report] {exception?.GetType().Name}: {exception?.Message}{details}");
        }
    }
}
