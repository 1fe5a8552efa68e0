/*
 * Holds one row per contract, each with counts due today, past due and all open. Records is
 * init-only and must be set.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public class MyWorkTicketsModel
    {
        public IEnumerable<Record> Records { get; init; } = null!;

        public class Record
        {
            public long ContractId { get; init; }
            public string ContractName { get; init; } = null!;
            public int DueTodayCount { get; init; }
            public int PastDueCount { get; init; }
            public int AllOpenCount { get; init; }
        }
    }
}
