/*
 * Result of one job poll; both flags false means neither finished nor failed.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed record AutodeskAccDownloadJobStatus(bool IsComplete, bool IsFailed, string? DownloadId);
