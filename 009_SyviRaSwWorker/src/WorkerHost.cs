/*
 * Binds each options section from configuration, makes a relative storage root absolute, and
 * registers the two Refit API clients with a bearer token and base address. It then registers the
 * worker's services as singletons and adds the polling loop as the hosted service that drives
 * them.
 */
using Microsoft.Extensions.Options;
using Refit;
using Serilog;
using SyviRa.Core.Configuration;
using SyviRa.SwWorker.Configuration;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker;

/// <summary>
/// The worker's settings and services, as Program runs them; the end-to-end test builds its host the same way.
/// </summary>
public static class WorkerHost
{
    public static void Configure(HostApplicationBuilder builder)
    {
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
                // An absolute RootPath is kept as is; a relative one such as "storage" under
                // content root C:\app becomes C:\app\storage.
                storage.RootPath = Path.GetFullPath(storage.RootPath, builder.Environment.ContentRootPath);
            }
        });

        // Every API call marked "Authorization: Bearer" takes the worker's token from the authentication service.
        RefitSettings Refit(IServiceProvider services) => new()
        {
            AuthorizationHeaderValueGetter = (_, cancellationToken) =>
                new ValueTask<string>(services.GetRequiredService<IAuthenticationService>().GetAccessTokenAsync(cancellationToken))
        };
        // BaseUrl is read when a client is created; an empty or relative value makes the Uri
        // constructor throw at that point.
        void BaseAddress(IServiceProvider services, HttpClient client) =>
            client.BaseAddress = new Uri(services.GetRequiredService<IOptions<SyviRaApiOptions>>().Value.BaseUrl);
        builder.Services.AddRefitGeneratedClient<ISyviRaApiClient>(Refit).ConfigureHttpClient(BaseAddress);
        builder.Services.AddRefitGeneratedClient<IEntitlementGateApi>(Refit).ConfigureHttpClient(BaseAddress);
        // Registers IHttpClientFactory, which FusionCadEngine uses to create its named client.
        builder.Services.AddHttpClient();

        builder.Services.AddSingleton<IAuthenticationService, AuthenticationService>();
        builder.Services.AddSingleton<ISolidWorksService, SolidWorksService>();
        builder.Services.AddSingleton<ICadProcessRunner, CadProcessRunner>();
        builder.Services.AddSingleton<FusionCadEngine>();
        // The factory hands out the same FusionCadEngine instance whether it is asked for by its
        // class or as an adapter.
        builder.Services.AddSingleton<ICadEngineAdapter>(services => services.GetRequiredService<FusionCadEngine>());
        // The adapter list yields Fusion and then SolidCraft in registration order, while a single
        // ICadEngineAdapter resolves to the last one registered, SolidCraft.
        builder.Services.AddSingleton<ICadEngineAdapter, SolidCraftCadEngine>();
        builder.Services.AddSingleton<IJobProcessor, JobProcessor>();
        builder.Services.AddSingleton<IFusionCatalogProcessor, FusionCatalogProcessor>();
        builder.Services.AddHostedService<JobPollingService>();
    }
}
