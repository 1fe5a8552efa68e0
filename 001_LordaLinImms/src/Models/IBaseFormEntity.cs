/*
 * Describes an entity that owns a work form, so that form screens can read and change it through
 * one contract. Nearly every member is asynchronous and cancelable and takes the caller's context,
 * so the implementer needs no context of its own. EntityId takes no context, and InvalidateCache
 * takes neither a context nor a token. The members cover the form's revision, name and title, its
 * task, device and case, preload values, saved and completed dates, result and comments, the page
 * reached, and checks on which form actions may run.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Models
{
	using Task = LordaLin.Imms.Data.Entities.Task;
    public interface IBaseFormEntity
    {
        long EntityId { get; }
        Task<WorkFormRevision> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetFormNameAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetFormTitleAsync(DbContext dc, CancellationToken ct = default);
        /// <summary>
        /// Task here is the data entity from the alias above, so Task&lt;Task&gt; is an awaited
        /// result that holds a Task entity, not a nested async operation.
        /// </summary>
        Task<Task> GetTaskAsync(DbContext dc, CancellationToken ct = default);
        Task<Device> GetDeviceAsync(DbContext dc, CancellationToken ct = default);
        Task<SR> GetCaseAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default);
        void InvalidateCache();
        Task<IDictionary<string, object>> GetPreloadDataAsync(DbContext dc, System.DateTime? date = null, CancellationToken ct = default);
        Task<bool> AllowsCaseCreationAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> AllowsFieldCaseCreationAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> HasRelatedCasesAsync(DbContext dc, CancellationToken ct = default);
        Task<List<TaskCaseListModel>> GetRelatedCasesAsync(DbContext dc, CancellationToken ct = default);
        Task<System.DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default);
        Task<User> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default);
        Task<System.DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default);
        Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanPauseFormAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanResumeFormAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanUnableToPerformFormAsync(DbContext dc, CancellationToken ct = default);
        Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default);
        Task<int> GetFormPageAsync(DbContext dc, CancellationToken ct = default);
        /// <summary>
        /// Spelled out as System.Threading.Tasks.Task because the alias above makes a bare Task
        /// mean the data entity; this member yields no value.
        /// </summary>
        System.Threading.Tasks.Task SaveFormPageAsync(DbContext dc, int page, CancellationToken ct = default);
        Task<Task> GetLastCompletedTaskAsync(DbContext dc, CancellationToken ct = default);
        /// <summary>
        /// Unlike its neighbours, this member requires the concrete Data.DataContext rather than
        /// any DbContext, so a caller that holds only a DbContext cannot call it.
        /// </summary>
        Task<Task> GetMostRecentCompletedTaskAsync(Data.DataContext dc, CancellationToken ct = default);
        Task<IBaseFormEntity> GetPreviousEntityAsync(DbContext dc, CancellationToken ct = default);
        Task<string> GetAuthorNameAsync(DbContext dc, CancellationToken ct = default);
    }
}
