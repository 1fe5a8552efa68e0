/*
 * Hosts the location details and custom fields views in the right frame, gives each its matching
 * child view model from the container view model, and binds the edit button to
 * EditLocationCommand.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class LocationDetailsContainerView 
    : UserControlView<LocationDetailsContainerViewModel>
{
    public LocationDetailsContainerView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        // With no view model the child content areas keep their previous content and the edit
        // button stays unbound.
        if (this.ViewModel == null)
        {
            return;
        }

        // New child views are created on each view model change and replace any earlier content.
        this.LocationDetailsView.Content = new LocationDetailsView { ViewModel = this.ViewModel.LocationDetailsViewModel };

        this.LocationDetailsCustomFieldsView.Content = new LocationDetailsCustomFieldsView
        {
            ViewModel = this.ViewModel.LocationDetailsCustomFieldsViewModel
        };

        this.BindCommand(this.ViewModel, vm => vm.EditLocationCommand, v => v.EditLocationButton)
            .DisposeWith(disposables);
    }
}
