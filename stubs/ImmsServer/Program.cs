// Stand-in for the maintenance server: starts the host at the "Host" and "Port" settings (appsettings.json: 127.0.0.1, port 0 = any free port; --port=N overrides; HttpsPort likewise) and prints the addresses and the file of the HTTPS certificate to trust.
using ImmsServer;

var app = StandIn.Build(args);
await app.StartAsync();
Console.WriteLine($"ImmsServer stand-in listening on {StandIn.Address(app)} and {StandIn.HttpsAddress(app)} (log in at the HTTPS address; its certificate: {StandIn.CertificateFile(app)})");
await app.WaitForShutdownAsync();
