using Microsoft.Extensions.Options;
using Refit;
using Serilog;
using SyviRa.Core.Configuration;
using SyviRa.SwWorker.Configuration;
using SyviRa.SwWorker.Services;

// The worker: signs in to the API as a Worker account, polls for pending generation jobs and runs
// them through SolidWorks (or another CAD engine), reporting the files back.
Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Information()
    .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
    .MinimumLevel.Override("Microsoft.Hosting.Lifetime", Serilog.Events.LogEventLevel.Information)
    .MinimumLevel.Override("System.Net.Http.HttpClient", Serilog.Events.LogEventLevel.Warning)
    .Enrich.FromLogContext()
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "syvira-swworker-.log"),
        rollingInterval: RollingInterval.Day, retainedFileCountLimit: 14)
    .CreateLogger();

try
{
    var builder = Host.CreateApplicationBuilder(args);
    builder.Services.AddSerilog();

    builder.Services.Configure<SyviRaApiOptions>(builder.Configuration.GetSection(SyviRaApiOptions.SectionName));
    builder.Services.Configure<JobPollingOptions>(builder.Configuration.GetSection(JobPollingOptions.SectionName));
    builder.Services.Configure<SolidWorksOptions>(builder.Configuration.GetSection(SolidWorksOptions.SectionName));
    builder.Services.Configure<FusionOptions>(builder.Configuration.GetSection(FusionOptions.SectionName));
    builder.Services.Configure<SolidCraftOptions>(builder.Configuration.GetSection(SolidCraftOptions.SectionName));
    builder.Services.Configure<StorageOptions>(builder.Configuration.GetSection(StorageOptions.SectionName));
    // A relative storage root is taken from the content root, as the API does, so a local run shares its files.
    builder.Services.PostConfigure<StorageOptions>(storage =>
    {
        if (!string.IsNullOrWhiteSpace(storage.RootPath))
        {
            storage.RootPath = Path.GetFullPath(storage.RootPath, builder.Environment.ContentRootPath);
        }
    });

    // Every API call marked "Authorization: Bearer" takes the worker's token from the authentication service.
    RefitSettings Refit(IServiceProvider services) => new()
    {
        AuthorizationHeaderValueGetter = (_, cancellationToken) =>
            new ValueTask<string>(services.GetRequiredService<IAuthenticationService>().GetAccessTokenAsync(cancellationToken))
    };
    void BaseAddress(IServiceProvider services, HttpClient client) =>
        client.BaseAddress = new Uri(services.GetRequiredService<IOptions<SyviRaApiOptions>>().Value.BaseUrl);
    builder.Services.AddRefitGeneratedClient<ISyviRaApiClient>(Refit).ConfigureHttpClient(BaseAddress);
    builder.Services.AddRefitGeneratedClient<IEntitlementGateApi>(Refit).ConfigureHttpClient(BaseAddress);
    builder.Services.AddHttpClient();

    builder.Services.AddSingleton<IAuthenticationService, AuthenticationService>();
    builder.Services.AddSingleton<ISolidWorksService, SolidWorksService>();
    builder.Services.AddSingleton<ICadProcessRunner, CadProcessRunner>();
    builder.Services.AddSingleton<FusionCadEngine>();
    builder.Services.AddSingleton<ICadEngineAdapter>(services => services.GetRequiredService<FusionCadEngine>());
    builder.Services.AddSingleton<ICadEngineAdapter, SolidCraftCadEngine>();
    builder.Services.AddSingleton<IJobProcessor, JobProcessor>();
    builder.Services.AddSingleton<IFusionCatalogProcessor, FusionCatalogProcessor>();
    builder.Services.AddHostedService<JobPollingService>();

    await builder.Build().RunAsync();
    return 0;
}
catch (Exception ex)
{
    Log.Fatal(ex, "The worker stopped: {Error}", ex.Message);
    return 1;
}
finally
{
    await Log.CloseAndFlushAsync();
}
