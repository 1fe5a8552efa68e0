namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view-model that gives its opener a result, e.g. the item picked or the answer to a message.
/// </summary>
public interface IViewModelWithResult<TResult> : IViewModel
{
	Task<TResult> Result { get; }
}
