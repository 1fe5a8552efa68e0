/*
 * Holds one status's work form ids, split by task kind (Device, Pm, SrForm, WtForm) and by PDF
 * versus native form, plus a combined set. Each of the two methods merges the four PDF sets or the
 * four native sets into a new set.
 */
namespace LordaLin.Imms.Utilities;

#nullable enable

public sealed class WorkFormIdsForTaskStatus
{
    public required ISet<long> DeviceTaskPdfWorkFormIds { get; init; }
    public required ISet<long> PmTaskPdfWorkFormIds { get; init; }
    public required ISet<long> SrFormTaskPdfWorkFormIds { get; init; }
    public required ISet<long> WtFormTaskPdfWorkFormIds { get; init; }

    public required ISet<long> DeviceTaskNativeWorkFormIds { get; init; }
    public required ISet<long> PmTaskNativeWorkFormIds { get; init; }
    public required ISet<long> SrFormTaskNativeWorkFormIds { get; init; }
    public required ISet<long> WtFormTaskNativeWorkFormIds { get; init; }

    /// <summary>
    /// Set on its own by the initializer; nothing here derives it from the eight sets above, so
    /// callers must fill it in to match.
    /// </summary>
    public required ISet<long> AllWorkFormIds { get; init; }

    public ISet<long> AllPdfWorkFormIds()
    {
        // A new HashSet is built, so the caller can change the result without touching the
        // properties. Ids found in more than one set appear once: {1,2} and {2,3} give {1,2,3}.
        var result = new HashSet<long>();
        result.UnionWith(DeviceTaskPdfWorkFormIds);
        result.UnionWith(PmTaskPdfWorkFormIds);
        result.UnionWith(SrFormTaskPdfWorkFormIds);
        result.UnionWith(WtFormTaskPdfWorkFormIds);

        return result;
    }

    public ISet<long> AllNativeWorkFormIds()
    {
        var result = new HashSet<long>();
        result.UnionWith(DeviceTaskNativeWorkFormIds);
        result.UnionWith(PmTaskNativeWorkFormIds);
        result.UnionWith(SrFormTaskNativeWorkFormIds);
        result.UnionWith(WtFormTaskNativeWorkFormIds);

        return result;
    }
}
