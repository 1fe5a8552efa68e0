using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// The state of a share: the navigator for error messages, the Windows share broker, and the title
/// and files of the share being requested.
/// </summary>
public partial class WinFileShareHelper
{
    private readonly IViewModelNavigator navigator;
    private DataTransferManager dataTransferManager;
    private string fileName;
    private List<IStorageItem> filesToShare = new();
}
