using System.Windows.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class CheckmarkTypeConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // PartialSelected maps to null for a three-state checkbox, and OnlySelected displays the same
    // as Selected. Null, any other type and undefined enum values throw.
    return
      value is CheckmarkType ct
        ? ct switch
          {
            CheckmarkType.NotSelected     => false,
            CheckmarkType.PartialSelected => (bool?)null,
            CheckmarkType.Selected        => true,
            CheckmarkType.OnlySelected    => true,
            _ => throw new ArgumentOutOfRangeException()
          }
        : throw new InvalidOperationException(nameof(value));
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
