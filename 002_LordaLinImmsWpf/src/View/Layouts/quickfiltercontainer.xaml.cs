/*
 * Row of quick-filter buttons built from an observable collection whose contents Refresh replaces
 * completely. A click on a button passes its QuickFilterModel to ClickCommand, then raises
 * FilterButtonClicked with the clicked button.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class QuickFilterContainer
{
    public event Action<FrameworkElement> FilterButtonClicked;
    public ICommand ClickCommand { get; set; }

    private readonly ObservableCollection<QuickFilterModel> filterModels = new();

    public QuickFilterContainer()
    {
        InitializeComponent();
        // The collection is bound only once, here, so Refresh changes only its contents.
        QuickFilterItemsControl.ItemsSource = filterModels;
    }

    public void Refresh(IEnumerable<QuickFilterModel> quickFilters)
    {
        filterModels.Clear();
        filterModels.AddRange(quickFilters);
    }

    private void FilterButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Clicks from anything other than a RadButton bound to a QuickFilterModel are ignored.
        if (sender is not Telerik.Windows.Controls.RadButton button ||
            button.DataContext is not QuickFilterModel model)
        {
            return;
        }

        ClickCommand?.InvokeCommand(model);
        FilterButtonClicked?.Invoke(button);
    }
}
