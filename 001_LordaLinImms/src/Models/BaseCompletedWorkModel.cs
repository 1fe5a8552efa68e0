/*
 * A reactive object holding completed tasks; the list property raises no change notifications.
 */
using LordaLin.Imms.Data.Entities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed class BaseCompletedWorkModel : ReactiveObject
{
    public IList<TaskModel> CompletedTasks { get; set; }
}
