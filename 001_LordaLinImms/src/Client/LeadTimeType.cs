namespace LordaLin.Imms.Client;

/// <summary>
/// The kind of a lead time rule. No member is named by the code yet; values arrive from the server.
/// </summary>
public enum LeadTimeType
{
}
