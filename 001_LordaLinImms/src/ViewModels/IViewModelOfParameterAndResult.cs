namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view model that takes a parameter when shown and hands back a result when it closes.
/// </summary>
public interface IViewModel<in TParameter, TResult> : IViewModelWithParameter<TParameter>, IViewModelWithResult<TResult>
{
}
