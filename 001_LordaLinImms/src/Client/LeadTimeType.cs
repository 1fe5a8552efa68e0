using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Kind of a default lead time rule. No code names a member yet.
/// </summary>
public enum LeadTimeType
{
}
