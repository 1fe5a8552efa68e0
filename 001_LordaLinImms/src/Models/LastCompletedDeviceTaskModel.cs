using System;

namespace LordaLin.Imms.Models;

/// <summary>
/// Latest completed task for the Workflow Status panel.
/// </summary>
public class LastCompletedDeviceTaskModel
{
    /// <summary>
    /// Task id.
    /// </summary>
    public long TaskId { get; set; }

    /// <summary>
    /// Device's id.
    /// </summary>
    public long DeviceId { get; set; }

    /// <summary>
    /// Completed date.
    /// </summary>
    public DateTime Completed { get; set; }
}
