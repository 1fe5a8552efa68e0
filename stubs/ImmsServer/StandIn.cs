// Stand-in for the maintenance server: builds the host, its state from the seed file, and the routes under /resources/.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ImmsServer;

/// <summary>
/// Builds the stand-in: Kestrel at the "Host" (127.0.0.1 in appsettings.json) and "Port" settings
/// (command line --port=N or appsettings.json; 0 takes any free port), the state read from the "Seed" file, and the
/// endpoints the client calls.
/// </summary>
public static class StandIn
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        int port = builder.Configuration.GetValue("Port", 0);
        builder.WebHost.UseUrls($"http://{builder.Configuration["Host"] ?? "localhost"}:{port}");
        string seed = Path.Combine(AppContext.BaseDirectory, builder.Configuration["Seed"] ?? "seed.json");
        builder.Services.AddSingleton(ServerState.Load(seed));

        var app = builder.Build();
        // The client may put the server under a context path (https://host/app/resources/).
        app.Use((context, next) =>
        {
            string path = context.Request.Path.Value ?? "";
            int at = path.IndexOf("/resources/", StringComparison.OrdinalIgnoreCase);
            if (at > 0)
                context.Request.Path = path[at..];
            return next(context);
        });
        app.UseRouting();
        var resources = app.MapGroup("resources");
        AuthEndpoints.Map(app, resources);
        var secured = AuthEndpoints.Secured(resources);
        AuthEndpoints.MapSessionEndpoints(secured);
        DownloadEndpoints.Map(secured);
        UploadEndpoints.Map(secured);
        FileEndpoints.Map(secured);
        return app;
    }

    /// <summary>The bound address (after StartAsync), e.g. http://127.0.0.1:43117/.</summary>
    public static Uri Address(WebApplication app) =>
        new(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/') + "/");
}
