// Stand-in for the maintenance server: starts the host at the "Host" and "Port" settings (appsettings.json: 127.0.0.1, port 0 = any free port; --port=N overrides) and prints the address.
using ImmsServer;

var app = StandIn.Build(args);
await app.StartAsync();
Console.WriteLine($"ImmsServer stand-in listening on {StandIn.Address(app)}");
await app.WaitForShutdownAsync();
