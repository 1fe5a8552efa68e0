/*
 * Supplies shared helpers for actions that build a task's detail models. The task id, user session
 * and file manager are checked once, when the fields are set in the primary constructor. Derived
 * actions then pass their own DbContext into the helpers: one checks whether a task's form
 * revision and its filled-in data are stored, one lists cases created from the task, and one
 * resolves the title of the create-case button.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public abstract class BaseTaskDetailsContainerModelAction(long taskId, IHasUserSession hasUserSession, IFileManager fileManager)
{
    protected readonly IHasUserSession HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

    protected readonly IFileManager FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));

    /// <summary>
    /// A task id of zero or below throws at construction, so the helpers can rely on TaskId being
    /// positive.
    /// </summary>
    protected readonly long TaskId = taskId > 0 ? taskId : throw new ArgumentOutOfRangeException(nameof(taskId));

    /// <summary>
    /// Returns false when the task has no form revision and true for any non-PDF form. A PDF form
    /// passes only when both the revision's file digest and this task's data file digest are found
    /// and the file manager reports both files as present.
    /// </summary>
    protected async Task<bool> VerifyRevisionAndDataDownloadedAsync(DbContext dc, ImmsTask task, CancellationToken ct)
    {
        if (task.FormRevision == null)
        {
            return false;
        }

        if (task.FormRevision.FormType() != WorkFormType.Pdf)
        {
            return true;
        }

        var workFormPdfRevisionDigest = await dc.Set<WorkFormPDFRevision>()
            .Where(it => it.Id == task.FormRevision.Id)
            .Select(it => it.FileMetaData.Digest)
            .FirstOrDefaultAsync(ct);
        var workFormPdfDataDigest = await dc.Set<WorkFormPDFData>()
            .Where(it => it.Revision.Id == task.FormRevision.Id && it.Task.Id == task.Id)
            .Select(it => it.File.Digest)
            .FirstOrDefaultAsync(ct);

        // A missing revision or data row makes FirstOrDefaultAsync return null, so the result is
        // false before the file manager is asked.
        return workFormPdfRevisionDigest != null &&
               workFormPdfDataDigest != null &&
               FileManager.Exists(FileManagerType.File, workFormPdfRevisionDigest) &&
               FileManager.Exists(FileManagerType.File, workFormPdfDataDigest);
    }

    /// <summary>
    /// Returns cases whose CreatedFromTaskId equals TaskId, with the highest PriorityNum first and
    /// newer cases first within equal priority. A case whose State is null is passed as not open.
    /// </summary>
    protected async Task<List<TaskCaseListModel>> GetRelatedCasesAsync(DbContext dc, CancellationToken ct)
    {
        var instanceSetting = await dc.GetInstanceSettingAsync(ct);

        return await dc.Set<SR>()
            .GetDetailsForList()
            .Where(it => it.CreatedFromTaskId == TaskId)
            .OrderByDescending(it => it.Priority.PriorityNum)
            .ThenByDescending(it => it.Created)
            .AsNoTrackingWithIdentityResolution()
            .Select(it => it.ToTaskCaseListModel(it.State != null && it.State.IsOpen, true, instanceSetting))
            .ToListAsync(ct);
    }

    /// <summary>
    /// Delegates directly to CaseButtonTitleResolver.
    /// </summary>
    protected static Task<string> GetCreateCaseButtonTitleAsync(DataContext dc, User user, HashSet<long> contractIds, CancellationToken ct)
    {
        return CaseButtonTitleResolver.GetCreateCaseButtonTitleAsync(dc, user, contractIds, ct);
    }
}
