/*
 * Groups what a workflow list shows: its tasks, one optional transition, state updates, optional
 * task templates and the current activity with its color. Colors are stored as integers and
 * converted to ARGB values on each read.
 */
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class WorkflowListModel
{
    public IReadOnlyCollection<TaskModel> Tasks { get; set; } = [];
    public TransitionModel? Transition { get; set; }
    public IReadOnlyCollection<StateUpdateModel> StateUpdates { get; set; } = [];
    public IReadOnlyCollection<OptionalTaskTemplateModel> OptionalTasks { get; set; } = [];
    public string? Activity { get; set; }
    public bool IsActivityColorVisible { get; set; }
    public int ActivityColor { get; set; }

    /// <summary>
    /// The conversion runs through ToArgbColor on each read, so a change to ActivityColor shows up
    /// here right away.
    /// </summary>
    public int ActivityArgbColor => ActivityColor.ToArgbColor();

    public sealed class OptionalTaskTemplateModel
    {
        public long Id { get; set; }

        public string? Name { get; set; }

        public string? Description { get; set; }

        public string? Properties { get; set; }

        public WorkFormType FormType { get; set; }

        public long SetTemplateId { get; set; }

        public bool HasForm => FormType != WorkFormType.None;
    }

    public sealed class StateUpdateModel
    {
        /// <summary>
        /// This is static and fixed at None, so HasForm below is false for every state update.
        /// </summary>
        public static WorkFormType FormType => WorkFormType.None;
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? Date { get; set; }
        public string? User { get; set; }
        public bool IsUndone { get; set; }
        public int StateColor { get; set; }

        public int StateArgbColor => StateColor.ToArgbColor();

        public bool HasForm => FormType != WorkFormType.None;
    }

    public sealed class TransitionModel
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public long TargetId { get; set; }
        public bool IsActive { get; set; }
    }
}
