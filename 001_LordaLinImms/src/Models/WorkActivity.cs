/*
 * Value type for a selected work activity: a state id, a task template id and a display name. Its
 * kind is worked out from which ids are set. Save writes the three values to the session store
 * under fixed keys, and Get reads those same keys back to rebuild the activity.
 */
using System;

namespace LordaLin.Imms.Models;

public readonly struct WorkActivity : IEquatable<WorkActivity>
{
    public enum Type { All = default, State, StateTaskTemplate, TaskTemplate }

    public WorkActivity(long stateId = 0, long taskTemplateId = 0, string name = null)
    {
        StateId = stateId;
        TaskTemplateId = taskTemplateId;
        // A null name passed here becomes the default activity name resource;
        // default(WorkActivity) skips this constructor and keeps a null Name.
        Name = name ?? AppResources.MenuDefaultActivityName;
    }

    public long StateId { get; }
    public long TaskTemplateId { get; }
    public string Name { get; }
    public bool IsAllWork => GetWorkActivityType() == Type.All;

    /// <summary>
    /// Both ids are zero, which GetWorkActivityType classifies as All.
    /// </summary>
    public static WorkActivity AllWork => new (0);

    /// <summary>
    /// Name takes part in equality, so two activities with the same ids but different names are
    /// unequal.
    /// </summary>
    public bool Equals(WorkActivity other)
    {
        return StateId == other.StateId && TaskTemplateId == other.TaskTemplateId && Name == other.Name;
    }

    public override bool Equals(object obj)
    {
        return obj is WorkActivity workActivity &&
               workActivity.StateId == StateId && workActivity.TaskTemplateId == TaskTemplateId &&
               workActivity.Name == Name;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(StateId, TaskTemplateId, Name);
    }

    public Type GetWorkActivityType()
    {
        // For example, (0,0) is All, (5,0) is State, (5,7) is StateTaskTemplate and (0,7) is
        // TaskTemplate. A negative state id such as (-1,0) also yields TaskTemplate, because it is
        // not zero and not above zero.
        return StateId == 0 && TaskTemplateId == 0 ? Type.All : StateId > 0 ? TaskTemplateId > 0 ? Type.StateTaskTemplate : Type.State : Type.TaskTemplate;
    }

    public void Save(IHasUserSession hasUserSession)
    {
        if (hasUserSession == null)
        {
            throw new ArgumentNullException(nameof(hasUserSession));
        }

        // These keys must match the ones read in Get.
        hasUserSession.UserSession.Store.Set("SelectedActivityStateId", StateId);
        hasUserSession.UserSession.Store.Set("SelectedActivityTaskTemplateId", TaskTemplateId);
        hasUserSession.UserSession.Store.Set("SelectedActivityName", Name);
    }

    public static WorkActivity Get(IHasUserSession hasUserSession)
    {
        return hasUserSession == null
            ? throw new ArgumentNullException(nameof(hasUserSession))
            : new WorkActivity(hasUserSession.UserSession.Store.Get<long>("SelectedActivityStateId"), hasUserSession.UserSession.Store.Get<long>("SelectedActivityTaskTemplateId"), hasUserSession.UserSession.Store.Get<string>("SelectedActivityName") ?? AppResources.MenuDefaultActivityName);
    }

    public static bool operator ==(WorkActivity activity1, WorkActivity activity2)
    {
        return activity1.Equals(activity2);
    }

    public static bool operator !=(WorkActivity activity1, WorkActivity activity2)
    {
        return !activity1.Equals(activity2);
    }
}
