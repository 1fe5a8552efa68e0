/*
 * Declares the TaskStatusReason entity, a uniquely named reason with an optional TaskStatus, a
 * disabled flag, timestamps, and optional links to the users who created and last updated it.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Splat;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;

namespace LordaLin.Imms.Data.Entities;

[Index(nameof(Name), IsUnique=true)]
public class TaskStatusReason : DataEntity
{
    /// <summary>
    /// Starts as an empty string.
    /// </summary>
    [NotNull]
    public string Name { get; set; } = string.Empty;

    public TaskStatus? Status { get; set; }

    public bool Disabled { get; set; }

    public DateTime? Created { get; set; }

    public long? CreatedById { get; set; }

    public User? CreatedBy { get; set; }

    public DateTime? LastModified { get; set; }

    public DateTime? Updated { get; set; }

    public long? UpdatedById { get; set; }

    public User? UpdatedBy { get; set; }
}
