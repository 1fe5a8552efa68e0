/*
 * Picks an asset icon resource from a category found in one of three places: a raw AssetClass, a
 * model's AssetClass, or an AssetType entity's category. It falls back to the generic Asset icon.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class AssetCategoryToIconConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    AssetClass? category;
    if (value is AssetClass directCategory)
      category = directCategory;
    else if (value is IAssetModel model && model.AssetClass is { } modelCategory)
      category = modelCategory;
    else if (value is AssetType assetType && assetType.Category?.Type is { } entityCategory)
      category = entityCategory;
    else
      category = null;

    // A null or unlisted category gets the generic icon. FindResource throws when a key is absent
    // from the resources rather than returning null.
    return category switch
    {
      AssetClass.Trackable => Application.Current.FindResource("AssetTrackable"),
      AssetClass.Consumable => Application.Current.FindResource("AssetConsumable"),
      _ => Application.Current.FindResource("Asset")
    };
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => DependencyProperty.UnsetValue;
}
