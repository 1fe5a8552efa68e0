/*
 * Home-screen section of LOTO permit tiles with a title, where each tile carries status ids, a
 * title, a count and a colour.
 */
namespace LordaLin.Imms.Models;

public sealed class HomeScreenLotoPermitsModel
{
    /// <summary>
    /// Defaults to an empty collection, so an uninitialized section never has null tiles.
    /// </summary>
    public IReadOnlyCollection<HomeScreenLotoPermitTileModel> Tiles
    {
        get;
        init;
    } = [];

    public string SectionTitle
    {
        get;
        init;
    }
}

public sealed record HomeScreenLotoPermitTileModel
{
    public required long StatusId
    {
        get;
        init;
    }

    public required long StatusSyncId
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

    public required int Color
    {
        get;
        init;
    }

    /// <summary>
    /// A tile with a count of zero or less can't be navigated.
    /// </summary>
    public bool CanNavigate => Count > 0;
}
