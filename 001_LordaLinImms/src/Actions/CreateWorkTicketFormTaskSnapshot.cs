/*
 * Snapshot for a queued form-task create that adds a dependency on the work ticket entity
 * identified by WorkTicketId to the base dependencies.
 */
using System.Globalization;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

#nullable enable

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketFormTaskSnapshot : WorkTicketFormTaskUpdateSnapshot<WTFormTaskCreate>
{
    public long WorkTicketId { get; set; }

    public override string Description => $"Create Work Ticket Form Task: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    public override ISet<IServerUpdateDependency> GetDependencies()
    {
        // The comparer merges an equal dependency coming from the base set into a single entry.
        return new HashSet<IServerUpdateDependency>(base.GetDependencies(), ServerUpdateDependency.EqualityComparer)
        {
            new ServerUpdateDependency {
                Type = ServerUpdateDependencyType.Entity,
                Name = typeof(WT).GetFullName(),
                Reference = WorkTicketId.ToString(CultureInfo.InvariantCulture),
            },
        };
    }
}
