// Stand-in for the maintenance server: starts the host on 127.0.0.1 at the port of the "Port" setting or --port argument (0 = any free port) and prints the address.
using ImmsServer;

var app = StandIn.Build(args);
await app.StartAsync();
Console.WriteLine($"ImmsServer stand-in listening on {StandIn.Address(app)}");
await app.WaitForShutdownAsync();
