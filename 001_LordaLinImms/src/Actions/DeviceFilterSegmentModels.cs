namespace LordaLin.Imms.Actions;

/// <summary>
/// Preset options for the State segment on the device filter main page.
/// </summary>
public enum DeviceFilterSegmentStateOption
{
    /// <summary>No state filter.</summary>
    All = 0,

    /// <summary>Not yet shared / not in a lifecycle milestone.</summary>
    Ready = 1,

    /// <summary>In a lifecycle milestone and either not completed or has pending associated tasks.</summary>
    InMilestone = 2,

    /// <summary>Component lifecycle complete; associated task-group marker is complete.</summary>
    Completed = 3,

    /// <summary>Held off corporate processing queue ("On Hold" queue).</summary>
    NotReady = 4,
}

/// <summary>
/// Preset options for the Task Template segment on the device filter main page.
/// </summary>
public enum DeviceFilterSegmentTaskTemplateOption
{
    /// <summary>No task template filter.</summary>
    All = 0,

    /// <summary>Templates assigned to work pending queue tasks (work package sub-milestone markers excluded).</summary>
    Ready = 1,

    /// <summary>All templates on existing work package or WTG task entities — any state. No direct filter mapping; intended as a setup target for StateList filters.</summary>
    InTask = 2,

    /// <summary>TaskState == NotStarted. Mutually exclusive with InProgress, Paused, Completed, Skipped. No filter option on this segment.</summary>
    NotStarted = 3,

    /// <summary>TaskState == InProgress. Mutually exclusive with NotStarted, Paused, Completed, Skipped. No filter option on this segment.</summary>
    InProgress = 4,

    /// <summary>TaskState == Paused. Mutually exclusive with NotStarted, InProgress, Completed, Skipped. No filter option on this segment.</summary>
    Paused = 5,

    /// <summary>TaskState == Completed. Mutually exclusive with other individual states.</summary>
    Completed = 6,

    /// <summary>TaskState == Skipped. Mutually exclusive with other individual states.</summary>
    Skipped = 7,
}
