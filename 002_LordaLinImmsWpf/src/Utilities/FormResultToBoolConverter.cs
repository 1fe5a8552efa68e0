/*
 * Binds a single FormResult property to several checkable controls. Each subclass fixes one
 * result, reports true only when the bound value equals it, and writes that result back when
 * checked.
 */
using System.Windows.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public abstract class FormResultToBoolConverter : IValueConverter
{
  private readonly FormResult result;

  protected FormResultToBoolConverter(FormResult result)
  {
    this.result = result;
  }

  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Null or any value that is not a FormResult reads as unchecked.
    return value is FormResult fr
      ? result == fr
      : false;
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Unchecking, or a null bool?, writes NotSet, never the opposite result.
    return
      value is bool b && b
      ? result
      : FormResult.NotSet;
  }
}

/// <summary>
/// Fixed to Pass; FailFormResultToBoolConverter mirrors it for Fail.
/// </summary>
public sealed class PassFormResultToBoolConverter : FormResultToBoolConverter
{
  public PassFormResultToBoolConverter() : base(FormResult.Pass) { }
}

public sealed class FailFormResultToBoolConverter : FormResultToBoolConverter
{
  public FailFormResultToBoolConverter() : base(FormResult.Fail) { }
}
