/*
 * Results of an integrity-maintenance pass; NoPendingCheck is 0 and so the default value.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data
{
    public enum IntegrityMaintenanceOutcome
    {
        NoPendingCheck,
        Completed,
        Deferred,
        RequiresFullSync,
        RequiresSessionReset,
        Recovered,
    } // IntegrityMaintenanceOutcome
} // LordaLin.Imms.Data
