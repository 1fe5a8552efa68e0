/*
 * Code-behind that only loads the XAML; DevicePickerList reaches into its named parts, such as
 * ItemList, SearchTextBox and ProgressBar.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

public partial class ItemHierarchicalPickerList : UserControlView<ItemHierarchicalPickerListViewModel>
{
    public ItemHierarchicalPickerList()
    {
        InitializeComponent();
    }
}
