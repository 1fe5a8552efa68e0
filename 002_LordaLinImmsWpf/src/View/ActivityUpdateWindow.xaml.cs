/*
 * Hosts the activity update form in a modal window over an ActivityUpdateViewModel, through the
 * shared form window base.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(ActivityUpdateWindow), Modal = true)]
public partial class ActivityUpdateWindow : BaseFormWindow<ActivityUpdateViewModel>
{
    public ActivityUpdateWindow()
    {
        InitializeComponent();
    }
}
