using System.Text.RegularExpressions;

namespace LordaLin.Imms.Actions.Queue;

partial class RegexCheetahHost
{
    /// <summary>
    /// Matches the cheetah host under lordalin.com, optionally followed by a single
    /// `-` or `.` separated word suffix before the domain. The whole host must match,
    /// so hosts with a prefix or with trailing labels do not match.
    /// </summary>
    [GeneratedRegex(@"^cheetah([-.]\w+)?\.lordalin\.com$", RegexOptions.IgnoreCase)]
    public static partial Regex CheetahHost();
}
