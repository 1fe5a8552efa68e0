using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Logical role of an invoice state. No code names a member yet.
/// </summary>
public enum InvoiceLogicalStateType
{
}
