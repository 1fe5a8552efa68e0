using System.Collections.Generic;

namespace LordaLin.Imms.Data;

/// <summary>
/// Represents the result of a database integrity check.
/// </summary>
public sealed class DatabaseIntegrityResult
{
     /// <summary>
     /// Gets a value indicating whether the database passed integrity checks.
     /// </summary>
     public bool IsValid { get; init; }

     /// <summary>
     /// Gets the type of corruption detected, if any.
     /// </summary>
     public DatabaseCorruptionLevel CorruptionLevel { get; init; }

     /// <summary>
     /// Gets the error message from the integrity check, if any.
     /// </summary>
     public string ErrorMessage { get; init; } = string.Empty;

     /// <summary>
     /// Gets the list of tables that were corrupted.
     /// </summary>
     public List<string> CorruptedTables { get; init; } = [];
}
