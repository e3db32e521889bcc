// Stand-in for the licence server that Activation:ControlPlaneUrl points at (the maker's, not available here).
// It always refuses: it knows no installation and issues no token, key or configurator grant, ever.
// It answers the routes ControlPlaneClient calls with the refusals that client reads.
namespace SyviRa.Stubs.LicenseServer;

public static class LicenseServerStandIn
{
    /// <summary>The reason every refusal carries in the envelope's Message.</summary>
    public const string Refused = "license_refused";

    /// <summary>Builds the stand-in listening on <paramref name="url"/> (e.g. http://127.0.0.1:0); the caller starts it.</summary>
    public static WebApplication Create(string url) => Build(["--urls", url]);

    /// <summary>dotnet run --project stubs/LicenseServer -- --urls http://127.0.0.1:5150</summary>
    public static void Main(string[] args) => Build(args).Run();

    private static WebApplication Build(string[] args)
    {
        // An empty builder reads no appsettings.json, so a host's Kestrel endpoints in the working
        // directory (the API's, in its tests) never take its address.
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { Args = args });
        builder.Configuration.AddCommandLine(args);
        builder.WebHost.UseKestrelCore();
        builder.Services.AddRoutingCore();
        var app = builder.Build();

        // Activation and configurator calls: 403 with Success=false and no Data, so the client returns
        // a failed result (activation "rejected", reservation/release/status unsuccessful with 403).
        app.MapPost("/api/activation/activate", () => Refuse());
        app.MapPost("/api/configurators/reserve", () => Refuse());
        app.MapPost("/api/configurators/release", () => Refuse());
        app.MapPost("/api/configurators/status", () => Refuse());
        // The evaluation receipt is refused too; the client throws on any non-success status.
        app.MapPost("/api/activation/evaluation", () => Refuse());
        // No installation is ever activated here, so a heartbeat finds none and carries no token.
        app.MapPost("/api/activation/heartbeat", () => Results.Json(
            new { success = false, data = new { status = "NotFound", reason = Refused, token = (object?)null }, message = Refused },
            statusCode: StatusCodes.Status404NotFound));
        return app;
    }

    private static IResult Refuse() => Results.Json(
        new { success = false, data = (object?)null, message = Refused }, statusCode: StatusCodes.Status403Forbidden);
}
