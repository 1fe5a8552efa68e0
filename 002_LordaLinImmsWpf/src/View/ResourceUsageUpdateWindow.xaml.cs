/*
 * Code-behind for the modal window that hosts the resource usage form, with
 * ResourceUsageUpdateViewModel as its view model.
 */
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(ResourceUsageUpdateWindow), Modal = true)]
public partial class ResourceUsageUpdateWindow : BaseFormWindow<ResourceUsageUpdateViewModel>
{
    public ResourceUsageUpdateWindow()
    {
        InitializeComponent();
    }
}
