/*
 * Holds the contracts, cases and work tickets an activity may be created against, and the acting
 * user; creation is allowed once any of the three lists has an entry.
 */
using LordaLin.Imms.Data.Entities;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models;

public sealed class ActivityCreateOptions {
	public IList<Contract> Contracts { get; init; } = new List<Contract>();

	public IList<IEntityListModel> Cases { get; init; } = new List<IEntityListModel>();

	public IList<IEntityListModel> WorkTickets { get; init; } = new List<IEntityListModel>();

	public User User { get; init; }

	/// <summary>
	/// Each list starts out empty, so this is false unless an initializer supplies at least one
	/// item.
	/// </summary>
	public bool CanCreate => Contracts.Any() || Cases.Any() || WorkTickets.Any();

	public ActivityCreateOptions() {
	}
}
