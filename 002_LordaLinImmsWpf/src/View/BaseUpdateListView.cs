/*
 * Base for views that list updates. Each time the model's UpdateModels value changes, the
 * subclass's UpdateList redraws on the main thread, and the subscription ends with the view
 * model's disposables. HandleAttachmentClicked lets subclasses pass an attachment click to the
 * view model's command.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View;

public abstract class BaseUpdateListView<TViewModel> : UserControlView<TViewModel>
    where TViewModel : BaseUpdateListViewModel
{
    protected abstract void UpdateList();

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel == null)
        {
            return;
        }

        // Also fires once on subscription with the current value, so the list is drawn as soon as
        // a view model is set.
        ViewModel.WhenAnyValue(vm => vm.Model.UpdateModels)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateList(); })
            .DisposeWith(disposables);
    }

    protected void HandleAttachmentClicked(BaseUpdateListModel.AttachmentModel model)
    {
        if (ViewModel == null)
        {
            return;
        }

        // Does nothing when no view model is set.
        ViewModel.AttachmentClickedCommand.InvokeCommand(model);
    }
}
