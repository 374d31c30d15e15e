// Stand-in for the device side of Xamarin.Essentials: only the members that Peldaria calls. The
// camera and the gallery read the photo's file path from the next input line.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Version AppVersion { get; private set; } = new Version(1, 0, 0);

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            AppVersion = activity.GetType().Assembly.GetName().Version;
        }
    }

    public static class FileSystem
    {
        private static string DeviceFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name)).FullName;
        }

        public static string CacheDirectory => DeviceFolder("cache");

        public static string AppDataDirectory => DeviceFolder("files");
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Platform.AppVersion.ToString(2);

        public static string CurrentBuild => Platform.AppVersion.Build.ToString();
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Any interface that is up, or any loopback one, counts as Internet here, so Local,
        /// ConstrainedInternet and Unknown never come back, unlike Xamarin.Essentials, which
        /// reports the device's actual connection.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class MediaPickerOptions
    {
    }

    public static class MediaPicker
    {
        /// <summary>
        /// Always true here; in Xamarin.Essentials it depends on the device having a camera.
        /// </summary>
        public static bool IsCaptureSupported => true;

        /// <summary>
        /// The options are ignored here, while Xamarin.Essentials uses their Title.
        /// </summary>
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => ReadPhotoPathAsync("camera");

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => ReadPhotoPathAsync("gallery");

        // The next input line is the photo's path; an empty line (or the end of input) cancels.
        private static Task<FileResult> ReadPhotoPathAsync(string source)
        {
            Console.WriteLine($"[{source}] photo path?");
            return Task.Run(() =>
            {
                string path = Console.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(path))
                    return null;
                if (!File.Exists(path))
                    throw new FeatureNotSupportedException("Photo introuvable : " + path);
                return new FileResult(Path.GetFullPath(path));
            });
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[Clipboard] {text}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.WriteLine($"[Dial] {number}");
        }
    }
}
