using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Null properties are omitted on write, so a cloned action carries only the values that were set.
/// </summary>
internal static class WorkTicketCloneSerializerOptions
{
    /// <summary>
    /// Serializer options used when cloning WT updates for partial server
    /// updates.
    /// </summary>
    internal static readonly JsonSerializerOptions Value = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
}
