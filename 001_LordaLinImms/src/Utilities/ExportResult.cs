namespace LordaLin.Imms.Utilities;

/// <summary>
/// The outcome of an export: the written file, or a message saying why none was written.
/// </summary>
public sealed class ExportResult
{
    /// <summary>A failed export: no file.</summary>
    public static ExportResult Failure => new();

    public string? FileName { get; set; }

    /// <summary>Set only once the file is written.</summary>
    public string? FilePath { get; set; }

    public string? Message { get; set; }

    public bool Success => !string.IsNullOrEmpty(FilePath);
}
