/*
 * Maps a work form type to its icon resource. It returns null for any other value or for an
 * unlisted type, which leaves the target empty.
 */
using System;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Converts <see cref="WorkFormType"/> to the matching platform icon geometry resource.
/// </summary>
public sealed class WorkFormTypeToIconConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is not WorkFormType workFormType)
    {
      return null;
    }

    // FindResource throws if an icon key is missing, unlike the TryFindResource lookups in the
    // case category and maintenance category icon converters.
    return workFormType switch
    {
      WorkFormType.Pdf => Application.Current.FindResource("IconFormPdf"),
      WorkFormType.Native => Application.Current.FindResource("IconFormNative"),
      WorkFormType.PowerDb => Application.Current.FindResource("IconFormPowerDb"),
      _ => null
    };
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
    throw new NotSupportedException();
}
