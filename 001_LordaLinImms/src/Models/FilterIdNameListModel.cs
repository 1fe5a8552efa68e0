/*
 * Immutable record holding an id, a name and an optional ARGB status colour, all set only at
 * initialization.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public record FilterIdNameListModel
{
    public long Id
    {
        get;
        init;
    }

    public string Name
    {
        get;
        init;
    }

    public int? StatusArgbColor
    {
        get;
        init;
    }
}
