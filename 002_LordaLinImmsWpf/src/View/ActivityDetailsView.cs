using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Aggregation;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.ViewModels;
using Microsoft.Win32;
using ReactiveUI;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Input;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class ActivityDetailsView : UserControlView<ActivityDetailsViewModel>
{
    public ActivityDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // Without a view model there is no model to pick a header from, so the touch events below
        // are not registered either.
        if (ViewModel == null)
        {
            return;
        }
        
        // Exactly one header is visible for case, work ticket and the two task types; any other
        // related type collapses all three.
        CaseHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.ServiceRequest ? Visibility.Visible : Visibility.Collapsed;
        WorkTicketHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.WorkTicket ? Visibility.Visible : Visibility.Collapsed;
        // Asset tasks and PM tasks share one task header and differ only in its title text.
        TaskHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType ==
                                      ActivityRelatedObjectType.DeviceTask ||
                                      ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.PmTask
            ? Visibility.Visible
            : Visibility.Collapsed;

        // For related types other than the two task types, the header text keeps its current value
        // instead of being reset.
        TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText = ViewModel.Model.RelatedObjectType switch
        {
            ActivityRelatedObjectType.DeviceTask => AppResources.DeviceTask,
            ActivityRelatedObjectType.PmTask => AppResources.PmTask,
            _ => TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText
        };

        // Register touch events for buttons
        this.RegisterButtonTouchEvents();
        
        
    }
    
    
    
    protected override void OnDeactivated()
    {
        // Touch handlers are removed on every deactivation so that reactivating does not attach
        // them twice.
        this.UnregisterButtonTouchEvents();
        base.OnDeactivated();
    }
}
