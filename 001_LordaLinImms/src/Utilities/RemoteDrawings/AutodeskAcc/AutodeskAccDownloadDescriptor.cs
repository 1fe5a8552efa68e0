/*
 * Immutable result for one version download: id, file type and an optional storage link.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed record AutodeskAccDownloadDescriptor(string? Id, string? FileType, Uri? DownloadUri);
