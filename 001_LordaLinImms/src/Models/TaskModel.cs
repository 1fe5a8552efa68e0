/*
 * Display model for a task entry. It holds the task's kind (Device, Pm, SrForm or WtForm), status
 * text and color, and form details, plus the reload tracking inherited from BaseShouldReloadModel.
 */
using JetBrains.Annotations;

using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class TaskModel : BaseShouldReloadModel
{
    public enum TaskType
    {
        Device,
        Pm,
        SrForm,
        WtForm
    }

    public long Id { get; init; }
    public string? Name { get; init; }
    public string? Date { get; set; }
    public string? Status { get; set; }
    public bool ShouldShowStatus { get; init; }
    public bool IsActive { get; init; }
    public int StatusColor { get; init; }
    /// <summary>
    /// Converts the stored StatusColor to an ARGB value on each read.
    /// </summary>
    public int StatusArgbColor => StatusColor.ToArgbColor();
    public bool HasCustomFields { get; set; }
    public LordaLin.Imms.Data.Extensions.WorkFormType FormType { get; set; }
    public required Data.Entities.WorkFormImage? FormImage { get; init; }
    public TaskType Type { get; init; }

    [UsedImplicitly]
    public bool NotInWorkflow { get; set; }
}
