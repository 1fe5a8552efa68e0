/*
 * Shares one file through the Windows share sheet, anchored to the WPF main window. Initialize
 * must run first, because it hooks the window's DataTransferManager request event. ShowShareUi
 * stores the title and resolves the path to a StorageFile in the background, then opens the sheet.
 * The system then raises OnDataRequested, which fills the package from the filesToShare and
 * fileName fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.Utilities;

public partial class WinFileShareHelper : IFileShareHelper, IDisposable
{
    public WinFileShareHelper(IViewModelNavigator navigator)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    /// <summary>
    /// Reads the handle of the main window at call time, so that window must already exist.
    /// </summary>
    public void Initialize()
    {
        IntPtr hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
        dataTransferManager = DataTransferManagerHelper.GetForWindow(hwnd);
        dataTransferManager.DataRequested += OnDataRequested;
    }

    public void ShowShareUi(Microsoft.Maui.Graphics.Rect shareSourceBounds,
                            string filePath,
                            string name)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // Kept in a field because the title is only read later, inside OnDataRequested.
        this.fileName = name;

        // Returns at once; the file lookup and the share sheet finish later.
        DoShowShareUiAsync(filePath).RunAndForget();
    }

    public void Dispose()
    {
        dataTransferManager.DataRequested -= OnDataRequested;
    }

    private async Task DoShowShareUiAsync(string filePath)
    {
        try
        {
            // A fresh list per share, read later by OnDataRequested.
            filesToShare = new List<IStorageItem>();
            StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);
            filesToShare.Add(file);
        }
        catch (Exception ex)
        {
            // If the path can't be opened as a StorageFile, the error is shown and the sheet never
            // opens.
            ExceptionHandler.OnIgnoredException(ex);
            ((IFileShareHelper)this).ShowFileSharingErrorMessage(navigator);
            return;
        }

        // Initialize the share operation
        IntPtr hwnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
        DataTransferManagerHelper.ShowShareUiForWindow(hwnd);
    }

    private void OnDataRequested(DataTransferManager sender, DataRequestedEventArgs args)
    {
        // The deferral holds the request open until Complete is called in the finally block.
        DataRequestDeferral deferral = args.Request.GetDeferral();

        try
        {
            // Specify the title and the files included in the share operation.
            DataPackage requestData = args.Request.Data;
            requestData.Properties.Title = fileName;

            args.Request.Data.RequestedOperation = DataPackageOperation.Copy;
            requestData.SetStorageItems(filesToShare);
        }
        catch (Exception ex)
        {
            ((IFileShareHelper)this).ShowFileSharingErrorMessage(navigator);
            ExceptionHandler.OnIgnoredException(ex);
        }
        finally
        {
            // End of work to handle data requested event, so complete deferral.
            deferral.Complete();
            // Empties the list once the request has been completed, whether or not filling it
            // succeeded.
            filesToShare.Clear();
        }
    }
}
