namespace LordaLin.Imms.Utilities;

/// <summary>
/// Shares a local file through the platform's share UI, and tells the user when that is not possible.
/// </summary>
public interface IFileShareHelper
{
    void ShowShareUi(Rect shareSourceBounds, string filePath, string name);

    void ShowFileNotFoundMessage(IViewModelNavigator navigator) =>
        navigator.NavigateMessage(AppResources.FileNotFound).RunAndForget();

    void ShowFileSharingErrorMessage(IViewModelNavigator navigator) =>
        navigator.NavigateMessage(AppResources.FailedToShare).RunAndForget();
}
