using System.Collections.Generic;

using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Configuration model for PM task details, including all required entities and related data.
/// </summary>
public class PmTaskDetailsConfig {
    /// <summary>Gets or sets the entity containing task information.</summary>
    public PMTask Task { get; set; } = null!;

    /// <summary>Gets or sets the device associated with the task.</summary>
    public Device Device { get; set; } = null!;

    /// <summary>Gets or sets the device's contracts.</summary>
    public ICollection<Contract>? DeviceContracts { get; set; }

    /// <summary>
    /// Gets or sets the description of the last task status update.
    /// </summary>
    public string? TaskLastUpdateDescription { get; set; }

    /// <summary>Gets or sets the last completed PM task for the device.</summary>
    public LastCompletedTaskModel? LastPm { get; set; }

    /// <summary>
    /// Gets or sets the previous PM task for the device with the same form.
    /// </summary>
    public LastCompletedTaskModel? PreviousPm { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether forms and data where downloaded successfully.
    /// </summary>
    public bool RevisionAndDataDownloaded { get; set; }

    /// <summary>Gets or sets the current user.</summary>
    public User User { get; set; } = null!;
}
