/*
 * Fetches the files a form needs before it can be shown: the PDF template of a form revision, the
 * XFDF field data of a task's form, and work form images. Each method checks that the server ids
 * and digests it needs are present and returns false when one is missing. Otherwise it hands an
 * interactive download action, the expected size and a progress caption to
 * FileDownloadManager.DownloadFileAsync, together with the shared navigator, network executor,
 * monitor and event bus fields.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using System.Threading;
using System.Threading.Tasks;
using static LordaLin.Imms.Data.Extensions.TaskStatusExtensions;

namespace LordaLin.Imms.Utilities;

public sealed partial class FormManager
{
    private Task ShowMessageAsync(string message, CancellationToken ct)
    {
        return navigator.NavigateMessage(message, ct: ct);
    }

    private async Task<bool> DownloadPdfAsync(DbContext dc, EntityPdfFormModel pdfFormModel, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The revision must exist and must be a WorkFormPDFRevision; a missing revision or any
        // other revision type throws instead of returning false.
        var revision = await ((IBaseFormEntity)pdfFormModel.Entity).GetFormRevisionAsync(dc, ct) as WorkFormPDFRevision
                       ?? throw new InvalidOperationException("revision");
        // Without a server sync id there is nothing to request, so the caller gets false and shows
        // its own failure message.
        if (revision.SyncId is null)
        {
            return false;
        }

        var pdfFileMetaData = await pdfFormModel.Entity.GetPdfFileMetaDataAsync(dc, ct)
                              ?? throw new InvalidOperationException("pdfFileMetaData");
        if (pdfFileMetaData.Digest is null)
        {
            return false;
        }

        return await FileDownloadManager.DownloadFileAsync(
            new DownloadWorkFormRevisionFile(fileManager, revision.SyncId.Value, pdfFileMetaData.Digest, NetworkActionType.Interactive),
            pdfFileMetaData.Size,
            AppResources.DownloadingPdfForm,
            navigator,
            networkActionExecutor,
            networkActionMonitor,
            eventBus,
            ct);
    }

    private async Task<bool> DownloadXfdfAsync(DbContext dc, EntityPdfFormModel pdfFormModel, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var task = await ((IBaseFormEntity)pdfFormModel.Entity).GetTaskAsync(dc, ct);
        // A null task, a task without form data, or form data without a sync id all end here with
        // false.
        if (task?.FormData is not { } workFormData || workFormData.SyncId is null)
        {
            return false;
        }

        var xfdfFileMetaData = await pdfFormModel.Entity.GetXfdfFileMetaDataAsync(dc, ct)
                               ?? throw new InvalidOperationException("xfdfFileMetaData");
        if (xfdfFileMetaData.Digest is null)
        {
            return false;
        }

        return await FileDownloadManager.DownloadFileAsync(
            new DownloadWorkFormDataFileByWorkFormType(fileManager, workFormData.SyncId.Value, xfdfFileMetaData.Digest,
                pdfFormModel.Entity.GetWorkFormDataType(), NetworkActionType.Interactive),
            xfdfFileMetaData.Size,
            AppResources.DownloadingPdfData,
            navigator,
            networkActionExecutor,
            networkActionMonitor,
            eventBus,
            ct);
    }

    /// <summary>
    /// Does no checks of its own; ShowWorkFormImageAsync has already rejected a null digest and
    /// calls this only when the file is not stored locally.
    /// </summary>
    private async Task<bool> DownloadWorkFormImageAsync(WorkFormImageDisplayModel model, CancellationToken ct)
    {
        return await FileDownloadManager.DownloadFileAsync(
            new DownloadWorkFormImage(fileManager, model, NetworkActionType.Interactive),
            model.Size,
            AppResources.DownloadingWorkFormImage,
            navigator,
            networkActionExecutor,
            networkActionMonitor,
            eventBus,
            ct);
    }
}
