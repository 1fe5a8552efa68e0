/*
 * Collects client models for a SQLite import into a named map set. Each added object's graph is
 * walked, and every node goes to the import handlers registered for its exact runtime type. Build
 * wraps the map set with the optional hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Import;

namespace LordaLin.Imms.Data;

internal sealed class SqliteDataModelImportBuilder: IDataImportBuilder<Client.IClassCode> {
	private readonly IDataModelMapSet models = new DataModelMapSet();
	private Func<DataContext, CancellationToken, Task>? beforeImport;
	private Func<DataContext, CancellationToken, Task>? afterImport;

	public IEnumerable<Client.IClassCode> Models => models.SelectMany(it => it.OfType<Client.IClassCode>());

	public IDataImportBuilder<Client.IClassCode> Add(Client.IClassCode data) {
		ArgumentNullException.ThrowIfNull(data);
		DataModelWalker.Walk(data, (value, path) => {
			// All handlers for the type are tried, not only the first, and the node counts as
			// handled if any of them accepts it.
			if (DataModelImportHandler.ByType.TryGetValue(value.GetType(), out var handlers)) {
				var handled = false;
				foreach (var handler in handlers) {
					if (handler.TryAdd(models, value, path)) {
						handled = true;
					}
				}
				if (handled) {
					return true;
				}
			}
			// An unhandled model with an Id stops the walk with the path text as the message.
			// Other unhandled nodes are only descended into.
			if (value is Client.IModelId) {
				throw new NotSupportedException(path.ToString());
			}
			return true;
		});
		return this;
	}

	public IDataImportBuilder<Client.IClassCode> AddRange(IEnumerable<Client.IClassCode> data, CancellationToken ct = default) {
		ArgumentNullException.ThrowIfNull(data);
		foreach (var it in data) {
			ct.ThrowIfCancellationRequested();
			Add(it);
		}
		return this;
	}

	public IDataImportBuilder<Client.IClassCode> RunBeforeImport(Func<DataContext, CancellationToken, Task> action) {
		beforeImport = action;
		return this;
	}

	public IDataImportBuilder<Client.IClassCode> RunAfterImport(Func<DataContext, CancellationToken, Task> action) {
		afterImport = action;
		return this;
	}

	/// <summary>
	/// The live map set is passed on, so Adds made after Build change the same maps.
	/// </summary>
	public IDataImport Build(CancellationToken ct = default)
		=> new DataModelImport(models, beforeImport, afterImport);
}
