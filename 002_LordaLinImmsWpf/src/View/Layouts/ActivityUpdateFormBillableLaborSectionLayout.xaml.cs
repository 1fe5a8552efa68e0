using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;

#nullable enable

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class ActivityUpdateFormBillableLaborSectionLayout : UserControl
{
    public ActivityUpdateFormBillableLaborSectionLayout()
    {
        InitializeComponent();
    }
    
	private void FormClickableValueEntryLayout_OnClick(object sender, RoutedEventArgs e)
	{
	    // Hangs on a labor row's entry (the row template): acts only when the clicked button's
	    // context is that row's labor entry and this control's context is the activity update
	    // form; any other click is ignored.
	    if (sender is not FrameworkElement { DataContext: UserBillableLaborModel laborModel } || DataContext is not ActivityUpdateFormViewModel viewModel)
	        return;

		// Opens the labor category list for the user who owns the clicked labor row.
		viewModel.ShowLaborCategoryListCommand.InvokeCommand(laborModel.User);
	}
}
