namespace LordaLin.Imms.Models
{
    /// <summary>
    /// The four Breaker values name a side; OneHole and TwoHole count the holes in a lug;
    /// Load, Source and the transformer sides land on a breaker, PBar and NBar on a bus bar.
    /// </summary>
    public enum SyntheticTerminationLandingType
    {
        BreakerTop,
        BreakerBottom,
        BreakerLeft,
        BreakerRight,
        OneHole,
        TwoHole,
        Load,
        Source,
        LoadTransformerPrimary,
        LoadTransformerSecondary,
        PBar,
        NBar,
    }
}
