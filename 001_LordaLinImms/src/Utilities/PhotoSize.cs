/*
 * Lists photo sizes: four named presets, then Custom and MaxWidthHeight, all with implicit values.
 */
namespace LordaLin.Imms.Utilities
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,

        MaxWidthHeight,
    }
}
