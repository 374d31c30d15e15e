// Stand-in for the Android API (Mono.Android): only the members that Peldaria's Android head calls.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Android renumbers the generated resource ids here; this head has no resources.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>What Android does when it starts the activity.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            // This stub makes the starting activity the context, unlike Android, where
            // Application.Context is the application's own context.
            Application.Context = this;
            OnCreate(savedInstanceState);
        }
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; internal set; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>
        /// This stub prints the text to the console and ignores the context and duration, unlike
        /// Android, which shows the toast on screen.
        /// </summary>
        public void Show()
        {
            Console.WriteLine($"[Toast] {_text}");
        }
    }
}

namespace Android.Graphics
{
    /// <summary>A decoded image; SkiaSharp does the decoding and encoding.</summary>
    public class Bitmap
    {
        public enum CompressFormat
        {
            Jpeg
        }

        internal SKBitmap Pixels { get; }

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return Pixels.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var pixels = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}
