/*
 * Code-behind for a user control bound to ProjectHierarchyViewModel and presented in the
 * NavigationView.DeviceContainerSelectorContent slot.
 */
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.DeviceContainerSelectorContent")]
public partial class ProjectHierarchyView : UserControlView<ProjectHierarchyViewModel>
{
    public ProjectHierarchyView()
    {
        InitializeComponent();
    }
}
