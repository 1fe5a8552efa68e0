namespace LordaLin.Imms.Models;

/// <summary>
/// The main view's side bar state kept in the session store; the method names are the store keys.
/// </summary>
public static class UserSessionTypeExtensions
{
    public static bool MainViewSideBarIsVisible(this UserSession userSession) =>
        userSession.Store.Get(nameof(MainViewSideBarIsVisible), true);

    public static MainViewSideBarWidth MainViewSideBarLastWidth(this UserSession userSession) =>
        userSession.Store.Get(nameof(MainViewSideBarLastWidth), MainViewSideBarWidth.Normal);
}
