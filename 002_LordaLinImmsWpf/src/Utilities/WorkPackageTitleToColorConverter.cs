/*
 * Colors a work package group header by matching its title text against localized status strings.
 * It uses seven shared frozen brushes, and gray for any title that does not match.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(string), typeof(SolidColorBrush))]
public sealed class WorkPackageTitleToColorConverter : IValueConverter
{
  private static SolidColorBrush CreateFrozenBrush(Color color)
  {
    var brush = new SolidColorBrush(color);
    brush.Freeze();
    return brush;
  }

  private static readonly SolidColorBrush RedBrush = CreateFrozenBrush(Colors.Red);
  private static readonly SolidColorBrush OrangeBrush = CreateFrozenBrush(Colors.Orange);
  private static readonly SolidColorBrush GoldBrush = CreateFrozenBrush(Colors.Gold);
  private static readonly SolidColorBrush GreenBrush = CreateFrozenBrush(Colors.Green);
  private static readonly SolidColorBrush GrayBrush = CreateFrozenBrush(Colors.Gray);
  private static readonly SolidColorBrush PurpleBrush = CreateFrozenBrush(Colors.Purple);
  private static readonly SolidColorBrush TealBrush = CreateFrozenBrush(Colors.Teal);

  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Null and non-string values also get gray, so the target never receives UnsetValue.
    if (value is not string title)
    {
      return GrayBrush;
    }

    // The == comparison is ordinal and case-sensitive, so a title must equal the resource string
    // exactly. The arms are checked in order, so if two resources held the same text the earlier
    // color would win, for example PastDue before DueToday.
    return title switch
    {
      var s when s == AppResources.PastDue => RedBrush,
      var s when s == AppResources.ShouldBeInProgress => PurpleBrush,
      var s when s == AppResources.DueToday => OrangeBrush,
      var s when s == AppResources.DueSoon => GoldBrush,
      var s when s == AppResources.InProgress => GreenBrush,
      var s when s == AppResources.Closeout => TealBrush,
      _ => GrayBrush
    };
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException("WorkPackageTitleToColorConverter is a OneWay converter.");
}
