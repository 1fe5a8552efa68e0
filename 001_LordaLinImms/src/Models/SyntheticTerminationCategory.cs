namespace LordaLin.Imms.Models
{
    /// <summary>
    /// The kind of conductor a termination carries.
    /// </summary>
    public enum SyntheticTerminationCategory
    {
        Conductor,
        Ground,
        Neutral,
    }
}
