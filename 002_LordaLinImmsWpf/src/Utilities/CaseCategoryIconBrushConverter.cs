using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Stroke for case category glyphs:
/// <list type="bullet">
///   <item>values[0] = kind</item>
///   <item>ConverterParameter (optional): <c>Fill</c> - transparent for Safety.</item>
///   <item>LOTO locked and unlocked use the DangerousAction and SystemBlueColor resources.</item>
///   <item>values[1] (optional) = ARGB value, used when its alpha is visible.</item>
///   <item>values[2] (optional) = fallback brush; black otherwise.</item>
/// </list>
/// </summary>
public sealed class CaseCategoryIconBrushConverter : IMultiValueConverter
{
  public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // A missing or wrong-typed first value falls back to the enum's default and follows that
    // kind's rules.
    CaseCategoryIconKind kind = values.Length >= 1 && values[0] is CaseCategoryIconKind k ? k : default;

    // "Fill" is matched case-insensitively and only makes Safety transparent. Every other kind
    // continues to the stroke rules.
    if (parameter is string param && param.Length > 0 && string.Equals(param, "Fill", StringComparison.OrdinalIgnoreCase))
    {
      if (kind == CaseCategoryIconKind.Safety)
        return Brushes.Transparent;
    }

    // The LOTO kinds ignore values[1] and values[2], and fall back to red or blue if their
    // resource is missing.
    return kind switch
    {
      CaseCategoryIconKind.LotoLocked =>
        Application.Current.TryFindResource("DangerousAction")
        ?? Brushes.Red,
      CaseCategoryIconKind.LotoUnlocked =>
        Application.Current.TryFindResource("SystemBlueColor")
        ?? Brushes.Blue,
      _ =>
        (values.Length > 1 && values[1] is int argb && argb.HasVisibleAlpha()
          ? ArgbToSolidColorBrushConverter.Convert(argb)
          : null)
        ?? (values.Length > 2 ? values[2] as System.Windows.Media.Brush : null)
        ?? Brushes.Black
    };
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
