/*
 * Pairs a contract sync id with its last synchronization time.
 */
using System;

namespace LordaLin.Imms.Models
{
    public sealed class ContractStoreModel
    {
        public long ContractSyncId { get; set; }

        public DateTime LastSynchronizationDate { get; set; }
    }
}
