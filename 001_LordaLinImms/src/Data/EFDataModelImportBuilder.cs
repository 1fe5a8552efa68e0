/*
 * Collects client objects into Entity Framework entities for one import. Each added object goes
 * through a shared DataMapper, whose object map supplies the entities. Build then settles the
 * entities' references against the DataContext and wraps them, with the optional before and after
 * hooks, in a DataEntityImport. References are normalized only when Build runs, so objects added
 * after that call are not covered by that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Import;

namespace LordaLin.Imms.Data;

internal sealed class EFDataModelImportBuilder(DataContext dc): IDataImportBuilder<Client.IClassCode> {
	private Func<DataContext, CancellationToken, Task>? beforeImport;
	private Func<DataContext, CancellationToken, Task>? afterImport;

	public DataContext Context { get; } = dc ?? throw new ArgumentNullException(nameof(dc));

	public DataMapper Mapper { get; } = new DataMapper();

	/// <summary>
	/// Evaluated again on every enumeration, and yields only the ObjectMap values that are
	/// DataEntity instances.
	/// </summary>
	public IEnumerable<DataEntity> Entities => Mapper.ObjectMap.Values.OfType<DataEntity>();

	public IDataImportBuilder<Client.IClassCode> Add(Client.IClassCode data) {
		ArgumentNullException.ThrowIfNull(data);
		Mapper.Map<DataEntity>(data);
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

	/// <summary>
	/// Each call replaces the stored hook, so only the last action given is kept; null leaves no
	/// hook.
	/// </summary>
	public IDataImportBuilder<Client.IClassCode> RunBeforeImport(Func<DataContext, CancellationToken, Task> action) {
		beforeImport = action;
		return this;
	}

	public IDataImportBuilder<Client.IClassCode> RunAfterImport(Func<DataContext, CancellationToken, Task> action) {
		afterImport = action;
		return this;
	}

	public IDataImportBuilder<Client.IClassCode> WithEntityLoader(Func<DataMapper, TypePair, object, DataEntity> loader) {
		Mapper.EntityLoader = loader;
		return this;
	}

	/// <summary>
	/// Passing null clears any loader set before, including one given as a delegate.
	/// </summary>
	public IDataImportBuilder<Client.IClassCode> WithEntityLoader(IDataMapperEntityLoader? loader) {
		Mapper.EntityLoader = loader != null ? loader.Load : null;
		return this;
	}

	public IDataImport Build(CancellationToken ct = default) {
		// References are normalized before the stale ones are detached, and both steps use the
		// same Context and Mapper.
		DataEntityRefHelper.NormalizeRefs(Context, Mapper);
		// We need to detach the entities that are referenced by the still unapplied loaders to avoid double tracking conflict
		DataEntityRefHelper.DetachStaleRefs(Context, Mapper);
		return new DataEntityImport(Entities, beforeImport, afterImport);
	}
}
