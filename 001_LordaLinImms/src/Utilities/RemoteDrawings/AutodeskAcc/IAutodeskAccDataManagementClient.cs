/*
 * Declares data management calls for remote drawings, each scoped by a project id. A caller can
 * fetch an item's tip version, and list or fetch downloads for a version and file type. It can
 * also create a download, which yields a nullable string, and read a download job by its id.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public interface IAutodeskAccDataManagementClient
{
    Task<AutodeskAccVersionDescriptor?> GetItemTipAsync(
        string projectId,
        string itemId,
        CancellationToken ct = default);

    Task<IReadOnlyList<AutodeskAccDownloadDescriptor>> GetVersionDownloadsAsync(
        string projectId,
        string versionId,
        string fileType,
        CancellationToken ct = default);

    Task<AutodeskAccDownloadDescriptor?> GetDownloadAsync(
        string projectId,
        string downloadId,
        CancellationToken ct = default);

    Task<string?> CreateDownloadAsync(
        string projectId,
        string versionId,
        string fileType,
        CancellationToken ct = default);

    Task<AutodeskAccDownloadJobStatus?> GetDownloadJobAsync(
        string projectId,
        string jobId,
        CancellationToken ct = default);
}
