/*
 * DownloadStatus holds Queued, Error or Completed, with Queued as the zero default; DownloadType
 * names the content fetched: drawings, work-form revisions and data, batches, or a what's-new
 * file.
 */
namespace LordaLin.Imms.Data.Entities
{
    public enum DownloadStatus
    {
        Queued,
        Error,
        Completed
    } // DownloadStatus

    public enum DownloadType
    {
        Drawing,
        WorkFormRevision,
        WorkFormRevisionZip,
        WorkFormDataDeviceTask,
        WorkFormDataPmTask,
        WorkFormDataSrFormTask,
        WorkFormDataWtFormTask,
        WorkFormDataBatchPdf,
        WorkFormDataBatchNative,
        DrawingBatch,
        WhatsNewFile,
    } // DownloadType
} // LordaLin.Imms.Data.Entities
