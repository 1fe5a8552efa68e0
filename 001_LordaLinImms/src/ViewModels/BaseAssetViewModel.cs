/*
 * Base class for asset view models that passes its dependencies to BaseDataActionViewModel.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public abstract class BaseAssetViewModel<TParameter> : BaseDataActionViewModel<TParameter>
    where TParameter : IHasViewModelBackStack
{
    protected BaseAssetViewModel(IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(
        dataActionExecutor,
        navigator, analyticsManager, messagePresenter)
    {
    }

    /// <summary>
    /// Shows plain message text through the navigator; awaiting it waits for that navigation.
    /// </summary>
    protected Task ShowMessageAsync(string messageText, CancellationToken ct)
    {
        return Navigator.NavigateMessage(messageText, ct: ct);
    }
}
