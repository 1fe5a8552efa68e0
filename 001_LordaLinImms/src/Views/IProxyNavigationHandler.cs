namespace LordaLin.Imms.Views;

/// <summary>
/// A view handle that may stand in for the navigation of another view (a proxy).
/// </summary>
public interface IProxyNavigationHandler
{
	bool IsNavigationProxy();
}
