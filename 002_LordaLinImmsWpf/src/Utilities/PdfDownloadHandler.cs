/*
 * Sends each browser download, without a save dialog, into a new GUID-named folder under a fixed
 * temp subfolder, and opens the share UI for the file once it is complete. OnBeforeDownload
 * records the target by download id, and OnDownloadUpdated removes that record on completion and
 * queues the share UI on the application dispatcher. CleanupOldTempFiles separately deletes
 * GUID-named folders created more than 24 hours ago.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using CefSharp;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Intercepts downloads from the browser: rather than prompting for a location, downloads go
/// to a private GUID-named temp folder and the share UI is shown once the download completes.
/// </summary>
public sealed class PdfDownloadHandler : IDownloadHandler
{
    private readonly WinFileShareHelper fileShareHelper;
    /// <summary>
    /// Keyed by DownloadItem.Id. An entry is added when a download starts and removed once when it
    /// completes, so the share UI opens at most once per download.
    /// </summary>
    private readonly ConcurrentDictionary<int, (string filePath, string fileName)> activeDownloads = new();

    public PdfDownloadHandler(WinFileShareHelper fileShareHelper)
    {
        this.fileShareHelper = fileShareHelper ?? throw new ArgumentNullException(nameof(fileShareHelper));
    }

    public bool CanDownload(IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, string url, string requestMethod)
    {
        return true;
    }

    public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
    {
        // A disposed callback can no longer be continued, so the download is declined.
        if (callback.IsDisposed)
            return false;

        string fileName = downloadItem.SuggestedFileName ?? "document.pdf";
        string tempFolder = Path.Combine(Path.GetTempPath(), "ZenviVan", Guid.NewGuid().ToString());
        if (!Directory.Exists(tempFolder))
            Directory.CreateDirectory(tempFolder);

        // If the folder still does not exist after creation, the download is declined instead of
        // continued.
        if (!Directory.Exists(tempFolder))
            return false;

        string filePath = Path.Combine(tempFolder, fileName);
        activeDownloads[downloadItem.Id] = (filePath, fileName);
        callback.Continue(filePath, showDialog: false);
        return true;
    }

    public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
    {
        if (!downloadItem.IsComplete)
            return;

        // TryRemove makes a repeated completion update, or an id never recorded, return without
        // showing anything.
        if (!activeDownloads.TryRemove(downloadItem.Id, out (string filePath, string fileName) downloaded))
            return;

        var (filePath, fileName) = downloaded;
        if (!File.Exists(filePath))
            return;

        // BeginInvoke queues the share UI on the UI thread without blocking the thread that
        // delivered the download update.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            fileShareHelper.ShowShareUi(Microsoft.Maui.Graphics.Rect.Zero, filePath, fileName);
        });
    }

    /// <summary>
    /// Best-effort cleanup of GUID-named download temp folders older than 24 hours.
    /// Failures are swallowed.
    /// </summary>
    public static void CleanupOldTempFiles()
    {
        try
        {
            string installFolder = Path.Combine(Path.GetTempPath(), "ZenviVan");
            if (!Directory.Exists(installFolder))
                return;

            TimeSpan leewayTime = TimeSpan.FromHours(24);
            // Despite its name, utcNow holds the cutoff: now minus 24 hours.
            DateTime utcNow = DateTime.UtcNow - leewayTime;
            foreach (string subFolder in Directory.GetDirectories(installFolder))
            {
                try
                {
                    // Only GUID-named folders are deleted, so anything else placed in the temp
                    // folder is left alone.
                    if (!Guid.TryParse(Path.GetFileName(subFolder), out _))
                        continue;
                    // A folder created 10 hours ago is at or after the cutoff and is kept; one
                    // created 30 hours ago is deleted.
                    if (Directory.GetCreationTimeUtc(subFolder) >= utcNow)
                        continue;

                    Directory.Delete(subFolder, recursive: true);
                }
                catch
                {
                    // Ignore individual folder failures.
                }
            }
        }
        catch
        {
            // Ignore overall failure.
        }
    }
}
