using LordaLin.Imms.Data.Entities;
using Microsoft.Data.Sqlite;
using Serilog;
using Serilog.Context;

namespace LordaLin.Imms.Data
{
    /// <summary>
    /// Levels rise in severity, so code may compare them by order, and Catastrophic calls for the
    /// most drastic recovery.
    /// </summary>
    public enum DatabaseCorruptionLevel
    {
        /// <summary>Database is healthy</summary>
        None,
        /// <summary>Some unimportant records may be affected</summary>
        Minor,
        /// <summary>Some important records may be affected</summary>
        Moderate,
        /// <summary>Critical data may be lost</summary>
        Severe,
        /// <summary>Database is unrecoverable via normal means</summary>
        Catastrophic
    } // DatabaseCorruptionLevel
} // LordaLin.Imms.Data
