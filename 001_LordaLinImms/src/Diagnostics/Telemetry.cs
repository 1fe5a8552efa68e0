/*
 * Holds a single ActivitySource named after this assembly and versioned with
 * ImmsClient.SchemaVersion.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Diagnostics;

internal static class Telemetry
{
    internal static readonly ActivitySource ActivitySource = new(typeof(Telemetry).Assembly.GetName().Name!, ImmsClient.SchemaVersion);
}
