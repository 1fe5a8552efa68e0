/*
 * Nine server-update states, including paired forms such as Rollback/RolledBack and
 * Discard/Discarded. RecoveryType and ServerUpdateStrategy each have two values, and the first
 * member of each is the default.
 */
namespace LordaLin.Imms.Data.Entities
{
    public enum ServerUpdateStatus
    {
        Queued,
        Error,
        Conflict,
        Rollback,
        Discard,
        DiscardRollback,
        Committed,
        RolledBack,
        Discarded
    } // ServerUpdateStatus

    public enum RecoveryType
    {
        Recoverable,
        NotRecoverable,
    } // RecoveryType

    public enum ServerUpdateStrategy
    {
        Default,
        DiscardFailedDependencies
    } // ServerUpdateStrategy
} // LordaLin.Imms.Data.Entities
