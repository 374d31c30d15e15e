// Stand-in for Peldaria's gateway server: its data (data.json) and the bodies it reads.
using System.Text.Json;
using SkiaSharp;

namespace Peldaria.Gateway
{
    public class GatewayData
    {
        public List<AttachmentType> AttachmentTypes { get; set; }
        public List<Driver> Drivers { get; set; }
    }

    public class AttachmentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int OrderNumber { get; set; }
    }

    public class Driver
    {
        public string Mail { get; set; }
        public string Password { get; set; }
        public bool MustRenewPassword { get; set; }
        public DriverUser User { get; set; }
        public Vehicle Vehicle { get; set; }
        public List<KmReading> Kms { get; set; }
        public List<JsonElement> Contacts { get; set; }
    }

    public class DriverUser
    {
        public int ClientId { get; set; }
        public string RegistrationCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Content { get; set; }
        public string Language { get; set; }
        public bool CanUpdateKms { get; set; }
    }

    public class Vehicle
    {
        public string Brand { get; set; }
        public string Model { get; set; }
        public int LatestKm { get; set; }
        public string RegistrationId { get; set; }
        public string RentCompanyName { get; set; }
        public DateTime ContractEndDate { get; set; }
        public int ContractDuration { get; set; }
        public double ContractMaxKms { get; set; }
    }

    public class KmReading
    {
        public DateTime Date { get; set; }
        public int Km { get; set; }
    }

    public record LoginBody(string UserName, string Password);

    public record ForgottenBody(string RegistrationCode, string Login);

    public record NewPasswordBody(string OldPassword, string NewPassword);

    public record NewKmsBody(string RegistrationId, int LatestKm);

    public static class Chart
    {
        /// <summary>The readings as a line over time, as a JPEG.</summary>
        public static byte[] Draw(List<KmReading> kms)
        {
            const int W = 600, H = 300, M = 30;
            using var surface = SKSurface.Create(new SKImageInfo(W, H));
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.White);
            using var axis = new SKPaint { Color = new SKColor(0x0D, 0x00, 0x31), StrokeWidth = 2, Style = SKPaintStyle.Stroke };
            canvas.DrawLine(M, H - M, W - M, H - M, axis);
            canvas.DrawLine(M, M, M, H - M, axis);

            var points = kms.OrderBy(k => k.Date).ToList();
            if (points.Count > 0)
            {
                long t0 = points[0].Date.Ticks, t1 = points[^1].Date.Ticks;
                int k0 = points.Min(k => k.Km), k1 = points.Max(k => k.Km);
                SKPoint At(KmReading k) => new SKPoint(
                    M + (W - 2 * M) * (t1 == t0 ? 0.5f : (k.Date.Ticks - t0) / (float)(t1 - t0)),
                    H - M - (H - 2 * M) * (k1 == k0 ? 0.5f : (k.Km - k0) / (float)(k1 - k0)));

                using var line = new SKPaint { Color = new SKColor(0x00, 0xD8, 0x82), StrokeWidth = 4, IsAntialias = true, Style = SKPaintStyle.Stroke };
                using var path = new SKPath();
                path.MoveTo(At(points[0]));
                foreach (var k in points.Skip(1))
                    path.LineTo(At(k));
                canvas.DrawPath(path, line);
                foreach (var k in points)
                    canvas.DrawCircle(At(k), 6, line);
            }

            using var image = surface.Snapshot();
            using var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 90);
            return jpeg.ToArray();
        }
    }
}
