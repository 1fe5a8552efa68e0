/*
 * A code-behind that registers four dependency properties for binding: a nullable maintenance
 * category type, a priority colour packed as an ARGB integer, a LOTO flag and an icon kind. Apart
 * from loading its markup, it holds no other logic.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

/// <summary>
/// Interaction logic for CaseCategoryIcon.xaml
/// </summary>
public partial class CaseCategoryIcon
{
    /// <summary>
    /// Nullable, so a case can have no category. The default is null.
    /// </summary>
    public static readonly DependencyProperty CategoryTypeProperty =
        DependencyProperty.Register(nameof(CategoryType), typeof(MaintenanceCategoryType?), typeof(CaseCategoryIcon));

    /// <summary>
    /// The colour is packed into one int as ARGB. With no value set, it is 0.
    /// </summary>
    public static readonly DependencyProperty PriorityArgbColorProperty =
        DependencyProperty.Register(nameof(PriorityArgbColor), typeof(int), typeof(CaseCategoryIcon));

    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    public static readonly DependencyProperty IsLotoCaseProperty =
        DependencyProperty.Register(nameof(IsLotoCase), typeof(bool), typeof(CaseCategoryIcon));

    public static readonly DependencyProperty CategoryIconKindProperty =
        DependencyProperty.Register(nameof(CategoryIconKind), typeof(CaseCategoryIconKind), typeof(CaseCategoryIcon));

    public CaseCategoryIcon()
    {
        InitializeComponent();
    }

    public MaintenanceCategoryType? CategoryType
    {
        get { return (MaintenanceCategoryType?)GetValue(CategoryTypeProperty); }
        set { SetValue(CategoryTypeProperty, value); }
    }

    public int PriorityArgbColor
    {
        get { return (int)GetValue(PriorityArgbColorProperty); }
        set { SetValue(PriorityArgbColorProperty, value); }
    }

    public bool IsLotoCase
    {
        get { return (bool)GetValue(IsLotoCaseProperty); }
        set { SetValue(IsLotoCaseProperty, value); }
    }

    public CaseCategoryIconKind CategoryIconKind
    {
        get { return (CaseCategoryIconKind)GetValue(CategoryIconKindProperty); }
        set { SetValue(CategoryIconKindProperty, value); }
    }
}
