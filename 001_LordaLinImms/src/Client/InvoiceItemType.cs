namespace LordaLin.Imms.Client;

/// <summary>
/// The kind of an invoice item. No member is named by the code yet; values arrive from the server.
/// </summary>
public enum InvoiceItemType
{
}
