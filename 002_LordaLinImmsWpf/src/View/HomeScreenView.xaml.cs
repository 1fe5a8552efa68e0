/*
 * Binds the favourite toggle command to the home screen's button and swaps the button's glyph and
 * tooltip whenever the view model's IsFavorite value changes.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class HomeScreenView 
    : UserControlView<HomeScreenViewModel>
{
    public HomeScreenView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The favourite button saves the home screen as a favourite screen, or removes it (ST10).
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Without a view model nothing is bound; the bindings are set up on a later activation
        // that has one.
        if (ViewModel is null) return;

        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        // ObserveOn puts the glyph and tooltip updates on the UI thread, since they change WPF
        // controls.
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                // One of two font glyph codes, chosen by the favourite state.
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);
    }
}
