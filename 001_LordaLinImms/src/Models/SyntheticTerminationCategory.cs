namespace LordaLin.Imms.Models
{
    /// <summary>
    /// The kind of conductor a termination carries; Breaker and Transformer group the terminations of those devices.
    /// </summary>
    public enum SyntheticTerminationCategory
    {
        Conductor,
        Ground,
        Neutral,
        Breaker,
        Transformer,
    }
}
