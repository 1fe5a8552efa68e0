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
        All = My | Initiated | Watching
    }
}
