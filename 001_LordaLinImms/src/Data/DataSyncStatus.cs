/*
 * Combinable sync-state bits; 0 is both Default and NotSynchronized, and Synchronized | Deleted is
 * 5.
 */
using System;

namespace LordaLin.Imms.Data
{
    [Flags]
    public enum DataSyncStatus
    {
        Default = 0,
        NotSynchronized = 0,
        Synchronized = 1,
        IsReference = 2,
        Deleted = 4,
    } // DataSyncStatus
} // LordaLin.Imms.Data
