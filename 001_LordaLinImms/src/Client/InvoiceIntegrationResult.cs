namespace LordaLin.Imms.Client;

/// <summary>
/// The outcome of handing an invoice to the integrated system. No member is named by the code yet; values arrive from the server.
/// </summary>
public enum InvoiceIntegrationResult
{
}
