using System.ComponentModel;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Removes the file copies the file presenter left behind: those of the current session at start-up,
/// and those of a session when the user session changes.
/// </summary>
public sealed class FilePresenterInitializer : IAppInitializer
{
    private readonly IFilePresenter filePresenter;
    private readonly IHasUserSession hasUserSession;
    private UserSession? session;

    public FilePresenterInitializer(IFilePresenter filePresenter, IHasUserSession hasUserSession)
    {
        this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    public Task Initialize(CancellationToken ct = default)
    {
        if (filePresenter is not FilePresenter presenter)
            return Task.CompletedTask;

        session = hasUserSession.UserSession;
        DeleteCopies(presenter, session);
        if (hasUserSession is INotifyPropertyChanged notifier)
        {
            notifier.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(IHasUserSession.UserSession) || ReferenceEquals(session, hasUserSession.UserSession))
                    return;
                DeleteCopies(presenter, session);
                session = hasUserSession.UserSession;
            };
        }
        return Task.CompletedTask;
    }

    private static void DeleteCopies(FilePresenter presenter, UserSession? ended)
    {
        if (ended == null)
            return;
        try
        {
            presenter.DeleteFileCopies(ended);
        }
        catch (IOException ex)
        {
            // A copy still open in another program stays until the next clean-up.
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
}
