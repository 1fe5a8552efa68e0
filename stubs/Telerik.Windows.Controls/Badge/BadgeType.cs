// Stand-in for Telerik's BadgeType: the kind of a RadBadge.

namespace Telerik.Windows.Controls.Badge;

public enum BadgeType
{
    Available,
    Away,
    ContentOnly,
    DoNotDisturb,
    Error,
    Offline,
    Success,
    Unread,
    Warning,
}
