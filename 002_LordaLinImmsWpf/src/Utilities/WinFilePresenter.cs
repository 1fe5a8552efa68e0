/*
 * Opens shared files with the Windows shell and roots local files in the user session's path.
 */
using System.ComponentModel;
using System.Diagnostics;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class WinFilePresenter : FilePresenter
    {
        private readonly IHasUserSession hasUserSession;

        public WinFilePresenter(IFileManager fileManager, IViewModelNavigator navigator, IHasUserSession hasUserSession) : base(fileManager, navigator)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        }

        /// <summary>
        /// Fetches a local copy through the base class. If none is returned, the call ends
        /// silently; otherwise the file opens in its associated application.
        /// </summary>
        protected override async Task ShareFileAsync(FileMetaData fileMetaData, string fileName, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(fileMetaData);
            var localFile = await GetFileAsync(fileMetaData, fileName, ct);
            if(localFile is null) return;

            try
            {
                Process.Start(new ProcessStartInfo { FileName = localFile, UseShellExecute = true });
            }
            catch(Win32Exception e)
            {
                ExceptionHandler.OnIgnoredException(e);
            }
        }

        /// <summary>
        /// Returns null when no user session is active.
        /// </summary>
        protected override string? GetFilesBaseDirectory() => hasUserSession.UserSession?.Path;
        protected override string? GetFilesBaseDirectory(UserSession session) => session?.Path;
    }
}
