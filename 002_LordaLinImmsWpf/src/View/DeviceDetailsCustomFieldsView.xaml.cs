/*
 * Shows a device's custom field values. Each time the view model publishes a non-null model,
 * UpdateUi fills the container on the UI thread through AddCustomFieldValues and passes it a save
 * callback only when the view model allows updates. The callback sends that same model to
 * SaveCommand. The subscription and the fill share the current view model's disposables, so both
 * end when the view model changes.
 */
using LordaLin.Imms.Wpf.View.Extensions;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for <see cref="DeviceDetailsCustomFieldsView"/>
/// </summary>
public partial class DeviceDetailsCustomFieldsView : UserControlView<DeviceDetailsCustomFieldsViewModel>
{
    public DeviceDetailsCustomFieldsView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // With no view model attached nothing is subscribed, so the container stays as it is.
        if (ViewModel is not { } viewModel)
        {
            return;
        }

        viewModel
            .WhenAnyValue(it => it.Model)
            .Where(it => it is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model => UpdateUi(model, disposables))
            .DisposeWith(disposables);
    }

    private void UpdateUi(EntityCustomFieldsModel model, CompositeDisposable disposables)
    {
        if (ViewModel is not { } viewModel)
        {
            return;
        }

        // CanUpdate is read once for each model, so a later change to it takes effect only when
        // the next model arrives.
        CustomFieldsContainer.AddCustomFieldValues(
            model.EntityDetails,
            viewModel.CustomFieldFileManager,
            model,
            viewModel.CanUpdate
                ? () => { Save(model); }
                : null,
            disposables);
    }

    private void Save(EntityCustomFieldsModel model)
    {
        if (ViewModel is not { } viewModel)
        {
            return;
        }
        // The same model instance that was rendered is passed to the command.
        viewModel.SaveCommand.InvokeCommand(model);
    }
}
