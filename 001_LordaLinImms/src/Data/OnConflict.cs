/*
 * Conflict modes; apart from Default, the names match SQLite's ON CONFLICT clauses.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data
{
    public enum OnConflict
    {
        Default,
        Rollback,
        Abort,
        Fail,
        Ignore,
        Replace
    } // OnConflict
} // LordaLin.Imms.Data
