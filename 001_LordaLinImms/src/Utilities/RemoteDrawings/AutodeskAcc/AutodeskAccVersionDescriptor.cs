/*
 * Version id with its storage link, null when the link is missing or unparseable.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed record AutodeskAccVersionDescriptor(string? VersionId, Uri? SourceDownloadUri);
