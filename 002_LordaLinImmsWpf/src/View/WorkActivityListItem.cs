/*
 * Base for rows in the work activity list. Each row holds the filter model it shows and a click
 * action; ItemSelectCommand passes that model to the action. Subclasses add their subscriptions to
 * Disposables, and Dispose releases them together.
 */
using System.Reactive;
using System.Reactive.Disposables;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using ReactiveUI;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View;

public abstract class WorkActivityListItem : DataObject, IDisposable
{
    protected readonly CompositeDisposable Disposables;
    private Action<BaseFilterStateModel> OnItemClickAction { get; }

    public ReactiveCommand<Unit, Unit> ItemSelectCommand { get; }
    public BaseFilterStateModel Model { get; }

    protected WorkActivityListItem(BaseFilterStateModel model, Action<BaseFilterStateModel> onItemClickAction)
    {
        Model = model;
        Disposables = [];
        OnItemClickAction = onItemClickAction;
        ItemSelectCommand = ReactiveCommand.Create(OnItemClick);
    }

    public void Dispose() => Disposables?.Dispose();

    private void OnItemClick() => OnItemClickAction?.Invoke(Model);
}
