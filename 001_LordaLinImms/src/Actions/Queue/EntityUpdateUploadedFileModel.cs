/*
 * Defines the exceptions for an upload with no file id and for a failed upload, which is flagged
 * as recoverable or not. It also defines the model that carries an uploaded file's type, Uuid and
 * SyncId.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Queue;

public sealed class UploadFileIdEmptyException : Exception
{
    /// <summary>
    /// Lets callers set FileType through the constructor without an object initializer.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public UploadFileIdEmptyException(string message, string fileType) : base(message) => FileType = fileType;

    public required string FileType { get; init; }
}

public sealed class UploadFileFailedException(string message, bool isRecoverable) : Exception(message)
{
    public bool IsRecoverable { get; init; } = isRecoverable;
}

public sealed class EntityUpdateUploadedFileModel
{
    public required EntityUpdateUploadedFileModelType FileType { get; init; }
    public required string Uuid { get; init; }
    public required long SyncId { get; init; }
}
