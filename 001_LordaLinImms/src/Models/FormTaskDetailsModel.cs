/*
 * Read-only view over a form task and its entity state, turning task fields into display text,
 * flags and colours. The description falls back to the task template's description, and the form
 * type falls back to WorkFormType.None when the task has no form revision. The update time and
 * user are hidden for tasks not yet started and for updates made by the service account.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class FormTaskDetailsModel : BaseShouldReloadModel
{
    private const string SystemUser = "service";

    public FormTask FormTask
    {
        get;
        init;
    }

    public EntityState EntityState
    {
        get;
        init;
    }

    public string Title => FormTask.Name;
    public bool IsCompleted => FormTask.Status == TaskStatus.Completed;
    public WorkFormType FormType => FormTask.FormRevision?.FormType() ?? WorkFormType.None;
    public string CompletionDescription => FormTask.CompletionDescription;
    public string Description => FormTask.Description ?? FormTask.TaskTemplate?.Description;
    public string FormStatus => FormTask.StatusName;

    public int FormStatusArgbColor => FormTask.GetStatusArgbColor();

    /// <summary>
    /// The time uses the current culture's date separator and AM/PM designator.
    /// </summary>
    public string Updated =>
        FormTask is not { IsStarted: true } || FormTask.UpdatedBy?.Name == SystemUser
            ? null
            : FormTask.Updated?.ToString("MM/dd/yy hh:mm tt");

    public string UpdatedBy =>
        FormTask is not { IsStarted: true } || FormTask.UpdatedBy?.Name == SystemUser
            ? null
            : FormTask.UpdatedBy?.FullName;

    public string EntityStatus => EntityState?.Name ?? AppResources.NotAvailable;

    /// <summary>
    /// Without an entity state, the colour comes from converting the integer 255 with ToArgbColor.
    /// </summary>
    public int EntityStatusArgbColor => EntityState?.Color.ToArgbColor() ?? 255.ToArgbColor();

    public bool ShowOpenFormButton => FormTask.Status != TaskStatus.Completed;
}
