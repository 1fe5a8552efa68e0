/*
 * Home-screen work package section with a title and tiles, where each tile holds a count keyed by
 * its priority-and-timing grouping.
 */
namespace LordaLin.Imms.Models;

public sealed class HomeScreenWorkPackageModel
{
    public string SectionTitle
    {
        get;
        init;
    }

    /// <summary>
    /// Has no default value, so Tiles is null unless it is initialized.
    /// </summary>
    public ICollection<HomeScreenWorkPackageTileModel> Tiles
    {
        get;
        init;
    }
}

public record HomeScreenWorkPackageTileModel
{
    public required WorkPackagePriorityAndTiming Grouping
    {
        get;
        init;
    }

    public required string Title
    {
        get;
        init;
    }

    public required int Count
    {
        get;
        init;
    }
}
