namespace LordaLin.Imms.Models
{
    /// <summary>
    /// The four Breaker values name a side; OneHole and TwoHole count the holes in a lug.
    /// </summary>
    public enum SyntheticTerminationLandingType
    {
        BreakerTop,
        BreakerBottom,
        BreakerLeft,
        BreakerRight,
        OneHole,
        TwoHole,
    }
}
