using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Resources;

/// <summary>
/// Glyph code points for the <see cref="FontName"/> font. Use with a
/// <see cref="TextBlock"/> whose <c>FontFamily</c> is set to that font.
/// </summary>
public static class SegoeGlyphs
{
    /// <summary>Font family name for the glyph set.</summary>
    public const string FontName = "Segoe MDL2 Assets";
    /// <summary>Add/remove contract glyph.</summary>
    public const string AddRemoveContract = "\uED63";
    /// <summary>Calendar glyph.</summary>
    public const string Calendar = "\uE787";
    /// <summary>Chevron down glyph.</summary>
    public const string ChevronDown = "\uE70D";
    /// <summary>Chevron up glyph.</summary>
    public const string ChevronUp = "\uE70E";
    /// <summary>Chevron right glyph.</summary>
    public const string ChevronRight = "\uE76C";
    /// <summary>Cancel glyph.</summary>
    public const string Cancel = "\uE711";
    /// <summary>More glyph.</summary>
    public const string More = "\uE712";
    /// <summary>Search glyph.</summary>
    public const string Search = "\uE721";
    /// <summary>Forward glyph.</summary>
    public const string Forward = "\uE72A";
    /// <summary>Back glyph.</summary>
    public const string Back = "\uE72B";
    /// <summary>Refresh glyph.</summary>
    public const string Refresh = "\uE72C";
    /// <summary>Lock glyph.</summary>
    public const string Lock = "\uE72E";
    /// <summary>Checkbox glyph.</summary>
    public const string Checkbox = "\uE739";
    /// <summary>CheckboxComposite glyph.</summary>
    public const string CheckboxComposite = "\uE73A";
    /// <summary>CheckboxFill glyph.</summary>
    public const string CheckboxFill = "\uE73B";
    /// <summary>CheckboxIndeterminate glyph.</summary>
    public const string CheckboxIndeterminate = "\uE73C";
    /// <summary>CheckboxCompositeReversed glyph.</summary>
    public const string CheckboxCompositeReversed = "\uE73D";
    /// <summary>CheckMark glyph.</summary>
    public const string CheckMark = "\uE73E";
    /// <summary>Clear glyph.</summary>
    public const string Clear = "\uE894";
    /// <summary>Switch user glyph.</summary>
    public const string SwitchUser = "\uE716";
    /// <summary>Up glyph.</summary>
    public const string Up = "\uE74A";
    /// <summary>Down glyph.</summary>
    public const string Down = "\uE74B";
    /// <summary>Person glyph.</summary>
    public const string Contact = "\uE77B";
    /// <summary>Copy glyph.</summary>
    public const string Copy = "\uE8C8";
    /// <summary>Download map glyph.</summary>
    public const string DownloadMap = "\uE826";
    /// <summary>Sync glyph.</summary>
    public const string Sync = "\uE895";
    /// <summary>SortLines glyph.</summary>
    public const string Sort = "\uE8CB";
    /// <summary>DockRight glyph.</summary>
    public const string DockRight = "\uE90D";
    /// <summary>Indicates that a hint, tip, or suggested action is available.</summary>
    public const string LightBulb = "\uEA80";
    /// <summary>Ring glyph.</summary>
    public const string Ringer = "\uEA8F";
    /// <summary>Generic scan glyph.</summary>
    public const string GenericScan = "\uEE6F";
    /// <summary>List glyph.</summary>
    public const string ClipboardList = "\uF0E3";
    /// <summary>Close glyph.</summary>
    public const string Close = "\uF13D";
    /// <summary>SignOut glyph.</summary>
    public const string SignOut = "\uF3B1";
    /// <summary>Setting glyph.</summary>
    public const string Setting = "\uE713";
    /// <summary>Feedback glyph.</summary>
    public const string Feedback = "\uE897";
    /// <summary>Attachment glyph.</summary>
    public const string Attachment = "\uE723";
    /// <summary>CircleInformation glyph.</summary>
    public const string Information = "\uF167";
    /// <summary>Contact glyph.</summary>
    public const string User = "\uE77B";
    /// <summary>User guide glyph.</summary>
    public const string UserGuide = "\uE8E5";
    /// <summary>Add glyph.</summary>
    public const string Add = "\uE710";
    /// <summary>Keyboard glyph.</summary>
    public const string Keyboard = "\uE765";
    /// <summary>Recent glyph.</summary>
    public const string Recent = "\uE823";
    /// <summary>SelectionModeBorder glyph.</summary>
    public const string SelectionModeBorder = "\uF271";
    /// <summary>FavoriteStar glyph.</summary>
    public const string FavoriteStarBorder = "\uE734";
    /// <summary>FavoriteStarFill glyph.</summary>
    public const string FavoriteStarFill = "\uE735";
    /// <summary>BulletedList glyph.</summary>
    public const string BulletedList = "\uE8FD";
    /// <summary>Devices glyph.</summary>
    public const string DrawingsAndDevices = "\uE8A1";
    /// <summary>DragControl glyph.</summary>
    public const string DragIndicator = "\uE700";
    /// <summary>TaskList glyph.</summary>
    public const string TaskList = "\uEADF";
    /// <summary>Location glyph.</summary>
    public const string Location = "\uE707";
    /// <summary>Preventive maintenance glyph.</summary>
    public const string PreventiveMaintenance = "\uE823";
    /// <summary>Rename glyph.</summary>
    public const string Rename = "\uE929";
    /// <summary>Cart glyph.</summary>
    public const string Cart = "\uE7BF";
    /// <summary>Filter Glyph.</summary>
    public const string Filter = "\uE71C";
    /// <summary>Rotate glyph.</summary>
    public const string RotateCamera = "\uE89E";
    /// <summary>Switch session glyph.</summary>
    public const string SwitchSession = "\uE895";
    /// <summary>Pin glyph.</summary>
    public const string MapPin = "\uE7B7";
    /// <summary>Video guide glyph.</summary>
    public const string VideoGuide = "\uE714";
    /// <summary>Edit glyph.</summary>
    public const string Edit = "\uE70F";
    /// <summary>Confirm glyph.</summary>
    public const string Confirm = "\uE8E1";
    /// <summary>Checklist glyph.</summary>
    public const string Checklist = "\uE9D5";
    /// <summary>Home glyph.</summary>
    public const string Home = "\uE80F";
    /// <summary>Warning glyph.</summary>
    public const string Warning = "\uE7BA";
    /// <summary>Device glyph.</summary>
    public const string TabletSelected = "\uEC74";
    /// <summary>Label glyph.</summary>
    public const string Label = "\uE932";
    /// <summary>Show glyph.</summary>
    public const string Show = "\uECC8";
    /// <summary>Hide glyph.</summary>
    public const string Hide = "\uECC9";
    /// <summary>Package glyph.</summary>
    public const string Package = "\uE7B8";
    /// <summary>FormatPainter glyph.</summary>
    public const string FormatPainter = "\uE771";

}
