using System;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Converts <see cref="MaintenanceCategoryType"/> to the matching platform icon geometry resource.
/// </summary>
public sealed class MaintenanceCategoryTypeToIconConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is not MaintenanceCategoryType category)
    {
      return DependencyProperty.UnsetValue;
    }

    // Keys must match the resource dictionary exactly, including the "IconIc" spelling. Task
    // uses IconIcCategoryTask. Unlisted values give UnsetValue.
    return category switch
    {
      MaintenanceCategoryType.Problem => FindResource("IconCategoryProblem"),
      MaintenanceCategoryType.Configuration => FindResource("IconIcCategoryConfiguration"),
      MaintenanceCategoryType.Install => FindResource("IconIcCategoryInstall"),
      MaintenanceCategoryType.Uninstall => FindResource("IconIcCategoryUninstall"),
      MaintenanceCategoryType.Pm => FindResource("IconCategoryPm"),
      MaintenanceCategoryType.Task => FindResource("IconIcCategoryTask"),
      _ => DependencyProperty.UnsetValue
    };
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
    throw new NotSupportedException();

  /// <summary>
  /// TryFindResource returns null for a missing key instead of throwing, so the icon appears empty.
  /// It searches the application's resources.
  /// </summary>
  private static object FindResource(string key)
  {
    return
      Application.Current.TryFindResource(key);
  }
}
