/*
 * Builds a pass/fail form-data control from a form page view model. The two radio buttons, the
 * comment box and the date picker are enabled only when the view model's display type is Editable,
 * and any other type leaves all four disabled.
 */
using LordaLin.Imms.ViewModels;
#nullable enable
using System;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AdditionalFormDataLayout : UserControl
{
    public AdditionalFormDataLayout(NativeFormPageViewModel viewModel)
    {
        // Checked before InitializeComponent, so a null view model fails before any UI is built.
        if(viewModel is null)
            throw new ArgumentNullException(nameof(viewModel));
        
        this.InitializeComponent();

        // Display type is read once here, so a later change to it does not re-enable or disable
        // these inputs.
        PassRadioButton.IsEnabled = viewModel.DisplayType == Imms.Utilities.FormDisplayType.Editable;
        FailRadioButton.IsEnabled = viewModel.DisplayType == Imms.Utilities.FormDisplayType.Editable;
        CommentTextBox.IsEnabled = viewModel.DisplayType == Imms.Utilities.FormDisplayType.Editable;
        DateTimePicker.IsEnabled = viewModel.DisplayType == Imms.Utilities.FormDisplayType.Editable;
    }
}
