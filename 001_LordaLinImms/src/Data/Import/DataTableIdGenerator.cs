/*
 * Hands out per-table sequential ids that are safe to request from several threads.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import;

public sealed class DataTableIdGenerator: IDataTableIdGenerator, IEnumerable<KeyValuePair<string, long>> {
	private readonly ConcurrentDictionary<string, long> tableSeq;

	public DataTableIdGenerator(IEnumerable<KeyValuePair<string, long>>? initialValues = null) {
		tableSeq = initialValues != null
						? new ConcurrentDictionary<string, long>(initialValues)
						: new ConcurrentDictionary<string, long>();
	}

	/// <summary>
	/// A table with no entry starts at 1. A table seeded with 5 returns 6, then 7.
	/// </summary>
	public long NewId(string table) => tableSeq.AddOrUpdate(table, 1, (_, id) => id + 1);

	public IEnumerator<KeyValuePair<string, long>> GetEnumerator()
		=> tableSeq.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator()
		=> GetEnumerator();
}
