// Stand-in for the gateway server that Peldaria talks to (/auth and /peldaria). Its data comes
// from data.json and lives in memory, new at each start. The sign-in part is plain: passwords
// from data.json, no mail (a new password is printed here), and a JWT that is random to the app
// but signed here, so that it still names its driver after the gateway restarts, as a real one.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Peldaria.Gateway;

var data = JsonSerializer.Deserialize<GatewayData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
string uploads = Environment.GetEnvironmentVariable("GATEWAY_UPLOADS");
if (string.IsNullOrEmpty(uploads))
    uploads = Path.Combine(Path.GetTempPath(), "peldaria-gateway-uploads");
uploads = Directory.CreateDirectory(uploads).FullName;
var signingKey = SHA256.HashData(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data.json")));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

Driver ByMail(string mail) => data.Drivers.FirstOrDefault(d => string.Equals(d.Mail, mail?.Trim(), StringComparison.OrdinalIgnoreCase));

string Sign(string claims) => Convert.ToHexString(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(claims)));

// The JWT: the driver's mail and a random part, then their signature.
Driver Bearer(HttpContext ctx)
{
    string header = ctx.Request.Headers.Authorization.ToString();
    int dot = header.LastIndexOf('.');
    if (!header.StartsWith("Bearer ") || dot < 0 || Sign(header.Substring(7, dot - 7)) != header.Substring(dot + 1))
        return null;
    return ByMail(Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(7).Split('.')[0])));
}

var auth = app.MapGroup("/auth");
auth.MapGet("/isServicesUP", () => Results.Ok(true));

auth.MapPost("/login", (LoginBody body) =>
{
    var driver = ByMail(body.UserName);
    if (driver == null || driver.Password != body.Password)
        return Results.Unauthorized();

    string claims = Convert.ToBase64String(Encoding.UTF8.GetBytes(driver.Mail)) + "." + Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    string jwt = claims + "." + Sign(claims);
    return Results.Ok(new Dictionary<string, object>
    {
        ["Token"] = Guid.NewGuid(),
        ["TokenEndOfLife"] = DateTime.Now.AddHours(12).ToString("s"),
        ["value"] = jwt,
        ["user"] = driver.User
    });
});

auth.MapPost("/forgottenPwd", (ForgottenBody body) =>
{
    var driver = ByMail(body.Login);
    if (driver == null || driver.User.RegistrationCode != body.RegistrationCode?.Trim())
        return Results.NotFound();

    driver.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(5));
    driver.MustRenewPassword = true;
    Console.WriteLine($"Nouveau mot de passe pour {driver.Mail} : {driver.Password}");
    return Results.Ok();
});

auth.MapGet("/checkPwdRenew", (HttpContext ctx) => Bearer(ctx) is Driver driver ? Results.Ok(driver.MustRenewPassword) : Results.Unauthorized());

auth.MapPost("/changePwd", (HttpContext ctx, NewPasswordBody body) =>
{
    var driver = Bearer(ctx);
    if (driver == null)
        return Results.Unauthorized();
    if (driver.Password != body.OldPassword || string.IsNullOrEmpty(body.NewPassword))
        return Results.BadRequest();

    driver.Password = body.NewPassword;
    driver.MustRenewPassword = false;
    return Results.Ok();
});

var api = app.MapGroup("/peldaria").AddEndpointFilter(async (ctx, next) => Bearer(ctx.HttpContext) == null ? Results.Unauthorized() : await next(ctx));

api.MapGet("/vehicle", (HttpContext ctx) => Results.Ok(Bearer(ctx).Vehicle));

api.MapGet("/kmsPlot", (string userRegistrationId) =>
{
    var driver = data.Drivers.FirstOrDefault(d => d.Vehicle.RegistrationId == userRegistrationId);
    if (driver == null)
        return Results.NotFound();
    lock (driver)
        return Results.File(Chart.Draw(driver.Kms), "image/jpeg");
});

api.MapPost("/newKms", (HttpContext ctx, NewKmsBody body) =>
{
    var driver = Bearer(ctx);
    lock (driver)
    {
        if (!driver.User.CanUpdateKms)
            return Results.Text("Vous n'êtes pas autorisé à mettre à jour le kilométrage", statusCode: 403);
        if (body.RegistrationId != driver.Vehicle.RegistrationId)
            return Results.Text($"Véhicule inconnu : {body.RegistrationId}", statusCode: 400);
        if (body.LatestKm < driver.Vehicle.LatestKm)
            return Results.Text($"Le kilométrage saisi ({body.LatestKm} km) est inférieur au kilométrage actuel ({driver.Vehicle.LatestKm} km)", statusCode: 400);

        driver.Vehicle.LatestKm = body.LatestKm;
        driver.Kms.Add(new KmReading { Date = DateTime.Now, Km = body.LatestKm });
        return Results.Ok();
    }
});

api.MapGet("/contacts", (HttpContext ctx) => Results.Ok(Bearer(ctx).Contacts));

api.MapGet("/attachmentTypes", () => Results.Ok(data.AttachmentTypes));

api.MapPost("/uploadAttachment", async (HttpContext ctx) =>
{
    var driver = Bearer(ctx);
    var form = await ctx.Request.ReadFormAsync();
    string vehicle = form["vehicleRegistrationId"];
    var file = form.Files["fileImage"];
    if (vehicle != driver.Vehicle.RegistrationId || file == null || string.IsNullOrEmpty(form["origin"])
        || !data.AttachmentTypes.Any(t => t.ID.ToString() == form["attachmentTypeCode"]))
        return Results.BadRequest();

    string path = Path.Combine(Directory.CreateDirectory(Path.Combine(uploads, vehicle)).FullName, Path.GetFileName(file.FileName));
    using (var stream = File.Create(path))
        await file.CopyToAsync(stream);
    Console.WriteLine($"Pièce jointe reçue : {path}");
    return Results.Ok();
});

Console.WriteLine($"Pièces jointes reçues dans : {uploads}");
app.Run("http://127.0.0.1:5080");
