// Stand-in for Xamarin.Essentials' device features: secure storage in a JSON file next to the app, the browser,
// launcher and clipboard as one console line each, network access always Internet, the GPS fix from DEVICE_LOCATION
// and the camera/gallery picture from DEVICE_PHOTO. Everything completes synchronously.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values are kept as plain indented JSON in securestorage.json, read and rewritten whole on
    /// each call under one lock; Xamarin.Essentials instead keeps them encrypted in the platform
    /// keychain or keystore.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object Gate = new object();
        static string FilePath => Path.Combine(AppContext.BaseDirectory, "securestorage.json");

        static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                   ?? new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values) =>
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                if (!values.Remove(key)) return false;
                Save(values);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (Gate)
                if (File.Exists(FilePath)) File.Delete(FilePath);
        }
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.Out.WriteLine($"Opened in browser: {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine($"Opened in browser: {uri?.OriginalString}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.Out.WriteLine($"Copied to clipboard: {text}");
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        /// <summary>
        /// This stub drops both arguments, while the library's request keeps them as
        /// DesiredAccuracy and Timeout.
        /// </summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// This stub ignores the request and the cancellation token; the library uses the request's
        /// accuracy and timeout and honours the token.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            Task.FromResult(Fix());

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        // DEVICE_LOCATION = "lat,lon" (invariant culture); unset or unparsable: no fix.
        static Location Fix()
        {
            var parts = (Environment.GetEnvironmentVariable("DEVICE_LOCATION") ?? "").Split(',');
            const NumberStyles style = NumberStyles.Float;
            return parts.Length == 2
                   && double.TryParse(parts[0].Trim(), style, CultureInfo.InvariantCulture, out var lat)
                   && double.TryParse(parts[1].Trim(), style, CultureInfo.InvariantCulture, out var lon)
                ? new Location(lat, lon)
                : null;
        }
    }

    public class MediaPickerOptions { }

    public abstract class FileBase
    {
        internal FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; internal set; }
        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo());

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo());

        // DEVICE_PHOTO = path of the picture; unset or missing file: the user cancelled.
        static FileResult Photo()
        {
            var path = Environment.GetEnvironmentVariable("DEVICE_PHOTO");
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }
}
