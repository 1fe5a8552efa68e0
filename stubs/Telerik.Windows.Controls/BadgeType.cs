// Stand-in for Telerik's BadgeType.

namespace Telerik.Windows.Controls;

public enum BadgeType
{
    Standard,
    Available,
    Busy,
    Away,
    DoNotDisturb,
    Offline,
    Success,
    Warning,
    Error,
}
