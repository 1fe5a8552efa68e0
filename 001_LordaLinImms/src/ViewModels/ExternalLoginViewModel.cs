/*
 * Hosts an external sign-in step for a LoginViewModel passed in through SetParameter, and exposes
 * that model's ServerUri and RedirectUrl. The Login command completes Result with the referrer it
 * receives and asks the view presenter to close this view. Login is enabled only while RedirectUrl
 * is a well-formed absolute URI. Disposing without a login completes Result with null.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels;

public sealed class ExternalLoginViewModel : ViewModel , IViewModel<LoginViewModel, string>, IViewModelWithResult<string>
{
    private readonly IViewPresenter viewPresenter;
    private readonly IViewModelNavigator navigator;
    private LoginViewModel loginViewModel;
    
    /// <inheritdoc/>
    public ReactiveCommand<string, Unit> Login { get; }

    /// <inheritdoc/>
    public Task<string> Result => result.Task;

    private readonly TaskCompletionSource<string> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string ServerUri => loginViewModel?.ServerUri;
    
    public string RedirectUrl => loginViewModel?.RedirectUrl;
 
    public ExternalLoginViewModel(IViewPresenter viewPresenter, IViewModelNavigator navigator)
    {
        this.viewPresenter = viewPresenter ?? throw new ArgumentNullException(nameof(viewPresenter));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        // The can-execute check is re-evaluated whenever RedirectUrl changes and is observed on
        // the main thread. A relative path or a null URL keeps Login disabled.
        Login = ReactiveCommand.CreateFromTask<string>(DoLogin, this.WhenAnyValue(x => x.RedirectUrl, buildUrl => Uri.IsWellFormedUriString(buildUrl, UriKind.Absolute)).ObserveOn(RxApp.MainThreadScheduler));
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (!result.Task.IsCompleted)
        {
            result.TrySetResult(null);
        }

        base.Dispose();
    }

    public void SetParameter(LoginViewModel parameter) 
    {
        loginViewModel = parameter;   
        // Both properties only forward to the new LoginViewModel, so their change notifications
        // are raised here by hand. This also re-evaluates Login's can-execute.
        this.RaisePropertyChanged(nameof(ServerUri));
        this.RaisePropertyChanged(nameof(RedirectUrl));
    }

    public Task CloseWindowAsync(CancellationToken ct = default)
    {
        return navigator.Close(this, ct: ct);
    }
    
    private Task DoLogin(string referrer)
    {
        this.result.SetResult(referrer);

        // The close request uses CancellationToken.None, so it cannot be canceled once the result
        // has been set.
        return viewPresenter.Execute<bool>(new CloseViewRequest(this), CancellationToken.None);
    }
}
