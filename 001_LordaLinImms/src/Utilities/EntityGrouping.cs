namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// An Entity grouping value used to filter.
    /// NOTE: These values are sent to the server, do not change this enum without bumping the server app to match.
    /// </summary>
    public enum EntityGrouping : long
    {
        /// <summary>
        /// "Mine" filter
        /// </summary>
        My = 0x00,
        /// <summary>
        /// "Initiated" filter
        /// </summary>
        Initiated = 0x01,
        /// <summary>
        /// "Watching" filter
        /// </summary>
        Watching = 0x02,
        /// <summary>
        /// "All" filter
        /// </summary>
        All = My | Initiated | Watching,
        /// <summary>
        /// Grouped by work location (production users with all work)
        /// </summary>
        ByWorkLocation = 0x04,
        /// <summary>
        /// Grouped by job plan task (production users with assigned work)
        /// </summary>
        ByJobPlanTask = 0x08,
        /// <summary>
        /// Not grouped
        /// </summary>
        DontGroup = 0x10
    }
}
