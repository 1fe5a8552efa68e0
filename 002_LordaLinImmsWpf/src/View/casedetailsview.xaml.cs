#pragma warning disable 1591

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View {
    /// <summary>
    /// Logic for CaseDetailsView.
    /// </summary>
    public sealed partial class CaseDetailsView: UserControlView<LordaLin.Imms.ViewModels.CaseDetailsViewModel>, System.Windows.Markup.IComponentConnector {
        
        private static readonly System.Windows.Media.SolidColorBrush PastDueBrush = System.Windows.Media.Brushes.Red;
        
        public CaseDetailsView() {
            this.InitializeComponent();
        }

        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            if(this.ViewModel is LordaLin.Imms.ViewModels.CaseDetailsViewModel viewModel) {
                // Null models are filtered out because UpdateUi dereferences the model without a
                // check, and updates are moved to the main thread because they touch controls.
                viewModel.WhenAnyValue(it => it.Model).Where(model => model is not null).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe(this.UpdateUi).DisposeWith(disposables);
            }
            if(this.ViewModel is LordaLin.Imms.ViewModels.CaseDetailsViewModel drawingViewModel) {
                // Unlike the model, a null drawing list is let through so that UpdateDrawingUi can
                // hide the drawing row.
                drawingViewModel.WhenAnyValue(it => it.DrawingListModel).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe(this.UpdateDrawingUi).DisposeWith(disposables);
            }
            // The command and text bindings below need a view model to bind against.
            if(this.ViewModel is null) {
                return;
            }
            //Bind the property ShowLocationCommand on ViewModel to the Command LocationButtonContainer
            this.BindCommand(this.ViewModel, vm => vm.ShowLocationCommand, v => v.LocationButtonContainer).DisposeWith(disposables);
            //Bind the property ShowRefreshInfoCommand on ViewModel to the Command RefreshStatusButton
            this.BindCommand(this.ViewModel, vm => vm.ShowRefreshInfoCommand, v => v.RefreshStatusButton).DisposeWith(disposables);
            //Show the refresh status text on RefreshStatusButton
            this.OneWayBind(this.ViewModel, vm => vm.RefreshStatusText, v => v.RefreshStatusButton.Content).DisposeWith(disposables);
        }

        /// <summary>
        /// Gives a details row its name and value and shows it only when it is visible and has a value.
        /// </summary>
        private static void SetEntry(LordaLin.Imms.Wpf.View.Layouts.DetailsEntryLayout entry, string name, string? value, bool isVisible = true) {
            entry.EntryName = name;
            entry.EntryValue = value ?? string.Empty;
            // A null value is shown as empty, but any whitespace-only value collapses the row even
            // when isVisible is true.
            entry.Visibility = isVisible && !string.IsNullOrWhiteSpace(value) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void UpdateUi(LordaLin.Imms.Models.CaseDetailsModel model) {
            SetEntry(this.StatusEntry, LordaLin.Imms.AppResources.Status, model.Status);
            SetEntry(this.PriorityEntry, LordaLin.Imms.AppResources.Priority, model.Priority);
            SetEntry(this.CategoryEntry, LordaLin.Imms.AppResources.Category, model.Category);
            SetEntry(this.SymptomEntry, LordaLin.Imms.AppResources.Symptom, model.Symptom, model.IsSymptomVisible);
            SetEntry(this.DescriptionEntry, LordaLin.Imms.AppResources.Description, model.Description, model.FieldBehaviorModel.IsVisibleBehavior(LordaLin.Imms.Client.SRField.Description));
            // The label turns plural only above one assignee: 2 gives Assignees, while 0 or 1
            // gives Assignee.
            SetEntry(this.AssigneeEntry, model.AssigneeCount > 1 ? LordaLin.Imms.AppResources.Assignees : LordaLin.Imms.AppResources.Assignee, model.Assignee, model.IsAssigneeVisible);
            // Location is set by hand rather than through SetEntry, so its visibility depends only
            // on IsLocationVisible and the row shows even without a location name.
            this.LocationButtonContainer.EntryName = LordaLin.Imms.AppResources.Location;
            this.LocationButtonContainer.EntryValue = model.LocationName ?? string.Empty;
            this.LocationButtonContainer.Visibility = model.IsLocationVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            SetEntry(this.DueDate, LordaLin.Imms.AppResources.DueDate, model.DueDateString, model.IsDueDateVisible);
            SetEntry(this.TimeZoneOffsetEntry, LordaLin.Imms.AppResources.TimeZoneDifference, model.TimeZoneOffset, model.IsTimeZoneOffsetVisible);
            SetEntry(this.ResolveBeforeEntry, LordaLin.Imms.AppResources.ResolveBefore, model.ResolveBefore, model.FieldBehaviorModel.IsVisibleBehavior(LordaLin.Imms.Client.SRField.ResolveBefore));
            SetEntry(this.RuleEntry, LordaLin.Imms.AppResources.Rule, model.Rule);
            SetEntry(this.UnitsEntry, LordaLin.Imms.AppResources.Units, model.UnitsCompleteString);
            SetEntry(this.TasksProgressEntry, LordaLin.Imms.AppResources.Tasks, model.TasksProgressString);
            if(model.DueDateType == LordaLin.Imms.Utilities.DueDateType.PastDue) {
                this.DueDate.EntryValueColor = PastDueBrush;
            }
            else {
                // The resource reference follows theme changes and also undoes the red left by an
                // earlier past-due model, since the same control is reused.
                this.DueDate.SetResourceReference(LordaLin.Imms.Wpf.View.Layouts.DetailsEntryLayout.EntryValueColorProperty, "LabelPrimary");
            }
        }

        private void UpdateDrawingUi(LordaLin.Imms.Models.CaseDrawingListModel? model) {
            this.DrawingButtonContainer.Visibility = model?.HasDrawings is true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.DrawingPopupList.ItemsSource = model?.Drawings;

            // Closing the popup and clearing the label keeps a previous model's drawings from
            // lingering once there are none.
            if(model?.HasDrawings is not true) {
                this.DrawingsPopup.IsOpen = false;
                this.DrawingNameLabel.Content = null;
                this.DrawingMoreIcon.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            
            this.DrawingNameLabel.Content = model.DetailsRowLabel;
            this.DrawingNameTextBlock.FullText = model.DetailsRowValue ?? string.Empty;
            // The name text appears only for a single drawing; with several, the popup list is
            // used instead.
            this.DrawingNameTextBlock.Visibility = model.HasSingleDrawing ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.DrawingMoreIcon.Visibility = System.Windows.Visibility.Visible;
        }

        private void DrawingButtonOnClick(object sender, System.Windows.RoutedEventArgs e) {
            var drawingListModel = this.ViewModel?.DrawingListModel;
            if(drawingListModel?.HasDrawings is not true) {
                return;
            }

            if(drawingListModel.HasMultipleDrawings) {
                // Centred over the hosting window, falling back to this control when it has no
                // window.
                this.DrawingsPopup.PlacementTarget = System.Windows.Window.GetWindow(this) ?? (System.Windows.UIElement)this;
                this.DrawingsPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                this.DrawingsPopup.IsOpen = true;
            }
            else if(this.ViewModel is not null) {
                // With exactly one drawing there is no choice to make, so it navigates straight to
                // DisplayDrawing.
                this.ViewModel.NavigateApplicableDrawingCommand.InvokeCommand(drawingListModel.DisplayDrawing);
            }
        }

        private void ClosePopupButtonOnClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DrawingsPopup.IsOpen = false;
        }

        private void DrawingPopupListOnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Clearing SelectedItem below raises this handler again with nothing added, which this
            // null check absorbs.
            var selected = e.AddedItems.OfType<LordaLin.Imms.Models.CaseDrawingListItemModel>().FirstOrDefault();
            if(selected is null) {
                return;
            }

            this.DrawingsPopup.IsOpen = false;
            // Clearing the selection lets the same drawing be picked again the next time the popup
            // opens.
            this.DrawingPopupList.SelectedItem = null;

            if(this.ViewModel is not null) {
                this.ViewModel.NavigateApplicableDrawingCommand.InvokeCommand(selected);
            }
        }
    }
}
#pragma warning restore 1591
