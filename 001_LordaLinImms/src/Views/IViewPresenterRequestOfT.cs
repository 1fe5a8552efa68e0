namespace LordaLin.Imms.Views;

/// <summary>
/// A view presenter request whose execution yields a TResult.
/// </summary>
public interface IViewPresenterRequest<TResult> : IViewPresenterRequest
{
}
