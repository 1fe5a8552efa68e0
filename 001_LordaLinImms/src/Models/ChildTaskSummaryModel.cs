/*
 * Immutable per-template summary of completed and total counts, two display flags and string
 * values, all set at initialization.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public sealed class ChildTaskSummaryModel
    {
        public long TaskTemplateId { get; init; }
        public string TaskTemplateName { get; init; }
        public int CompletedCount { get; init; }
        public int TotalCount { get; init; }
        public bool CanDrillIntoConductors { get; init; }
        public bool CanShowChildTasks { get; init; }
        /// <summary>
        /// Empty rather than null when not initialized.
        /// </summary>
        public IReadOnlyList<string> ConductorValues { get; init; } = Array.Empty<string>();
    }
}
