using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Outcome of an invoice export to an outside system. No code names a member yet.
/// </summary>
public enum InvoiceIntegrationResult
{
}
