using System;

namespace LordaLin.Imms.Models;

/// <summary>
/// Task completion information for the workflow status panel.
/// </summary>
public sealed class LastCompletedWorkflowTaskModel
{
    /// <summary>
    /// Task id.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Device's id.
    /// </summary>
    public long DeviceId { get; set; }

    /// <summary>
    /// Task name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Task template id.
    /// </summary>
    public long? TemplateId { get; set; }

    /// <summary>
    /// Task template set id.
    /// </summary>
    public long? SetTemplateId { get; set; }

    /// <summary>
    /// Task template name.
    /// </summary>
    public string TemplateName { get; set; }

    /// <summary>
    /// Task template color.
    /// </summary>
    public int? TemplateColor { get; set; }

    /// <summary>
    /// Completed date.
    /// </summary>
    public DateTime? Completed { get; set; }

    /// <summary>
    /// Order sequence for the workflow status panel.
    /// </summary>
    public int OrderNum { get; set; }
}
