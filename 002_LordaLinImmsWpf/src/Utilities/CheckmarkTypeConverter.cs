using System.Windows.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class CheckmarkTypeConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Undetermined maps to null for a three-state checkbox, and MandatoryCheck displays the same
    // as Checked. Null, any other type and undefined enum values throw.
    return
      value is CheckmarkType ct
        ? ct switch
          {
            CheckmarkType.Unchecked      => false,
            CheckmarkType.Undetermined   => (bool?)null,
            CheckmarkType.Checked        => true,
            CheckmarkType.MandatoryCheck => true,
            _ => throw new ArgumentOutOfRangeException()
          }
        : throw new InvalidOperationException(nameof(value));
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
