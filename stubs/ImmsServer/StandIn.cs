// Stand-in for the maintenance server: builds the host, its state from the seed file, the routes under /resources/, and the stand-ins for the outside services (identity provider, issue tracker, remote-drawing stores).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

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
        string host = builder.Configuration["Host"] ?? "localhost";
        // The remote-drawing stores are reached over HTTPS only: a second listener ("HttpsPort") with a
        // certificate made at start, which the caller trusts (Certificate).
        var certificate = NewCertificate(host);
        builder.WebHost.UseUrls($"http://{host}:{port}", $"https://{host}:{builder.Configuration.GetValue("HttpsPort", 0)}");
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
        {
            https.ServerCertificate = certificate;
            // A client certificate is asked for, not required: auth/pkilogin reads it (any issuer; the stand-in trusts its subject).
            https.ClientCertificateMode = Microsoft.AspNetCore.Server.Kestrel.Https.ClientCertificateMode.AllowCertificate;
            https.AllowAnyClientCertificate();
        }));
        builder.Services.AddSingleton(certificate);
        builder.Services.AddSingleton(new IdentityProvider(builder.Configuration["Oidc:User"]));
        builder.Services.AddSingleton(new ExternalSignIn());
        builder.Services.AddSingleton(new IssueTracker(builder.Configuration["Tracker:User"], builder.Configuration["Tracker:Token"]));
        builder.Services.AddSingleton(new RemoteDrawingStore(builder.Configuration.GetSection("RemoteDrawings").Get<List<RemoteDrawing>>() ?? [],
                                                             builder.Configuration["Aps:StorageHost"]));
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
        InstanceSettingEndpoints.Map(secured);
        ProductionCellEndpoints.Map(secured);
        // The outside services jobs reach, each on its own routes.
        OidcEndpoints.Map(app);
        ExternalSignIn.Map(app);
        TrackerEndpoints.Map(app);
        RemoteDrawingEndpoints.Map(app);
        return app;
    }

    /// <summary>The bound address (after StartAsync), e.g. http://127.0.0.1:43117/.</summary>
    public static Uri Address(WebApplication app) => Bound(app, "http://");

    /// <summary>The bound HTTPS address (after StartAsync), e.g. https://127.0.0.1:43118/.</summary>
    public static Uri HttpsAddress(WebApplication app) => Bound(app, "https://");

    private static Uri Bound(WebApplication app, string scheme) =>
        new(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses
               .First(a => a.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)).TrimEnd('/') + "/");

    /// <summary>The file the HTTPS certificate was written to at start (PEM), for the machine that should trust it.</summary>
    public static string CertificateFile(WebApplication app) =>
        Path.Combine(Path.GetTempPath(), "imms-standin", app.Services.GetRequiredService<X509Certificate2>().Thumbprint + ".crt");

    /// <summary>
    /// A self-signed certificate made at start, naming the host, this machine and localhost as its
    /// alternative names (and the host's address when it is one), written to <see cref="CertificateFile"/>.
    /// </summary>
    private static X509Certificate2 NewCertificate(string host)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        foreach (string name in new[] { host, "localhost", System.Net.Dns.GetHostName() }.Distinct())
        {
            if (System.Net.IPAddress.TryParse(name, out var address))
                names.AddIpAddress(address);
            else
                names.AddDnsName(name);
        }
        names.AddIpAddress(System.Net.IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        // Key identifiers, so that a chain check finds this certificate, not another stand-in's of the same name.
        var keyId = new X509SubjectKeyIdentifierExtension(request.PublicKey, false);
        request.CertificateExtensions.Add(keyId);
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromSubjectKeyIdentifier(keyId));
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(7));
        string file = Path.Combine(Path.GetTempPath(), "imms-standin", made.Thumbprint + ".crt");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, made.ExportCertificatePem());
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }
}
