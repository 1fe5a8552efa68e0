/*
 * Holds rows of case counts per contract and category, plus the distinct contract sync ids across
 * those rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models
{
    public sealed class MyCasesModel
    {
        public IEnumerable<Record> Records { get; init; } = null!;

        /// <summary>
        /// Rebuilt by enumerating Records on each access, so Records must be set first.
        /// </summary>
        public HashSet<long> UniqueContractSyncIds => Records.Select(it => it.ContractSyncId).ToHashSet();

        public class Record
        {
            public long ContractSyncId { get; init; }
            public string ContractName { get; init; } = null!;
            public long CategorySyncId { get; init; }
            public string CategoryName { get; init; } = null!;
            public int DueTodayCount { get; init; }
            public int PastDueCount { get; init; }
            public int AllOpenCount { get; init; }

            public string ResolveDisplayName()
            {
                // An empty category name shows the contract name; any other category name is shown
                // after a leading tab, e.g. a tab then "Leaks".
                return CategoryName == string.Empty ? ContractName : "\t" + CategoryName;
            }
        }
    }
}
