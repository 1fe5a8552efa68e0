using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Kind of an invoice item. No code names a member yet.
/// </summary>
public enum InvoiceItemType
{
}
