/*
 * Maps each case category icon kind to a named icon resource for one-way display. Unlisted kinds
 * and non-kind values give UnsetValue, so the binding falls back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Converts <see cref="CaseCategoryIconKind"/> to the matching platform icon geometry resource.
/// </summary>
public sealed class CaseCategoryIconKindToIconConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is not CaseCategoryIconKind kind)
    {
      return DependencyProperty.UnsetValue;
    }

    return kind switch
    {
      CaseCategoryIconKind.Energized => FindResource("IconEnergized"),
      CaseCategoryIconKind.Orm => FindResource("IconOrm"),
      CaseCategoryIconKind.Excavation => FindResource("IconExcavation"),
      CaseCategoryIconKind.Safety => FindResource("IconSafety"),
      CaseCategoryIconKind.LotoLocked => FindResource("IconLotoLocked"),
      CaseCategoryIconKind.LotoUnlocked => FindResource("IconLotoUnlocked"),
      _ => DependencyProperty.UnsetValue
    };
  }

  /// <summary>
  /// Because this throws, bindings that use this converter must stay one-way.
  /// </summary>
  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
    throw new NotSupportedException();

  /// <summary>
  /// TryFindResource returns null for a missing key. A kind whose resource is absent therefore
  /// passes null to the target, rather than UnsetValue or an exception.
  /// </summary>
  private static object FindResource(string key)
  {
    return
      Application.Current.TryFindResource(key);
  }
}
