using System.IO;
using Android.Graphics;
using Peldaria.Droid;
using Peldaria.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ImageCompressionService))]
namespace Peldaria.Droid
{
    /// <summary>
    /// Re-encodes a photo as JPEG at the given quality and writes it to the destination path.
    /// </summary>
    public class ImageCompressionService : IImageCompressionService
    {
        public byte[] CompressImage(byte[] imageData, string destinationPath, int compressionPercentage)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            using (var stream = new MemoryStream())
            {
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, compressionPercentage, stream);
                byte[] compressed = stream.ToArray();
                File.WriteAllBytes(destinationPath, compressed);
                return compressed;
            }
        }
    }
}
