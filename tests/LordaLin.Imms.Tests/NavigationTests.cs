using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Tests;

public class NavigationTests
{
    /// <summary>
    /// The platform part of the presenter: records what it is asked to show and close.
    /// </summary>
    private sealed class RecordingViewPresenter(IViewModelFactory factory, IViewModelStore store, IViewTypeResolver resolver)
        : ViewPresenter(factory, store, resolver)
    {
        public List<(IViewModel ViewModel, Type ViewType)> Shown { get; } = [];
        public List<IViewModel> Closed { get; } = [];
        public bool RefuseViews { get; set; }

        protected override Task<TResult> PostOnMainThread<TResult>(Func<Task<TResult>> action) => action();

        protected override Task<bool> OnViewRequest(ViewRequest request, Type viewType, CancellationToken ct)
        {
            if (RefuseViews)
                return Task.FromResult(false);
            Shown.Add((request.ViewModel, viewType));
            request.ViewModel.OnViewState(ViewState.Created);
            request.ViewModel.OnViewState(ViewState.Appeared);
            return Task.FromResult(true);
        }

        protected override Task<bool> OnCloseViewRequest(IViewModel viewModel, Type viewType, CancellationToken ct)
        {
            Closed.Add(viewModel);
            viewModel.Release();
            return Task.FromResult(true);
        }
    }

    public sealed class PickerViewModel(IViewModelNavigator navigator)
        : ViewModel, IViewModelWithParameter<string[]>, IViewModelWithResult<string>
    {
        private readonly TaskCompletionSource<string> result = new();

        public string[] Choices { get; private set; }
        public bool Initialized { get; private set; }
        public Task<string> Result => result.Task;

        public void SetParameter(string[] parameter) => Choices = parameter;

        public override Task Initialize(CancellationToken ct = default)
        {
            Initialized = true;
            return Task.CompletedTask;
        }

        public Task<bool> Pick(int index)
        {
            result.SetResult(Choices[index]);
            return navigator.ViewPresenter.Execute(new CloseViewRequest(this));
        }
    }

    public sealed class PickerView : View<PickerViewModel> { }

    private static (RecordingViewPresenter Presenter, IViewModelNavigator Navigator) Start()
    {
        // Registered as App.Configure and the platform's ConfigurePlatform register them.
        var services = new ServiceCollection()
            .AddSingleton<IServiceFactory, ServiceFactory>()
            .AddSingleton<IViewModelFactory, ViewModelFactory>()
            .AddSingleton<IViewModelStore, ViewModelStore>()
            .AddSingleton<IViewTypeResolver>(_ => new ViewTypeResolver())
            .AddSingleton<RecordingViewPresenter>()
            .AddSingleton<IViewPresenter>(p => p.GetRequiredService<RecordingViewPresenter>())
            .AddSingleton<IViewModelNavigator>(p => p.GetRequiredService<RecordingViewPresenter>())
            .AddTransient<PickerViewModel>()
            .BuildServiceProvider();
        return (services.GetRequiredService<RecordingViewPresenter>(), services.GetRequiredService<IViewModelNavigator>());
    }

    [Fact]
    public async Task Navigate_with_parameter_presents_the_view_model_and_its_result_comes_back()
    {
        var (presenter, navigator) = Start();

        var vm = (PickerViewModel)await navigator.Navigate(new ViewModelRequest(typeof(PickerViewModel), new[] { "pump", "valve" }));

        var shown = Assert.Single(presenter.Shown);
        Assert.Same(vm, shown.ViewModel);
        Assert.Equal(typeof(PickerView), shown.ViewType);
        Assert.Equal(["pump", "valve"], vm.Choices);
        Assert.True(vm.Initialized);
        Assert.Equal(ViewState.Appeared, ((IViewModel)vm).Metadata.ViewState);
        Assert.Contains(vm, presenter.ViewModelStore);

        Assert.True(await vm.Pick(1));

        Assert.Equal("valve", await vm.Result);
        Assert.Same(vm, Assert.Single(presenter.Closed));
        Assert.DoesNotContain(vm, presenter.ViewModelStore);
        Assert.True(((IViewModel)vm).Metadata.Disposed);
    }

    [Fact]
    public async Task A_view_model_whose_view_is_refused_is_released_and_null_returned()
    {
        var (presenter, navigator) = Start();
        presenter.RefuseViews = true;

        var vm = await navigator.Navigate(new ViewModelRequest(typeof(PickerViewModel), new[] { "pump" }));

        Assert.Null(vm);
        Assert.Empty(presenter.ViewModelStore);
    }

    [Fact]
    public void A_request_without_the_parameter_its_view_model_takes_is_rejected()
    {
        Assert.Throws<ArgumentException>(() => new ViewModelRequest(typeof(PickerViewModel)));
        Assert.Throws<ArgumentException>(() => new ViewModelRequest(typeof(PickerViewModel), "pump"));
    }

    [Fact]
    public async Task Duplicate_view_model_policy_is_honoured()
    {
        var (presenter, navigator) = Start();
        Task<IViewModel> Open(DuplicateViewModelPolicy policy)
            => navigator.Navigate(new ViewModelRequest(typeof(PickerViewModel), new[] { "pump" },
                new ViewPresenterOptions { DuplicateViewModelPolicy = policy }));

        var first = await Open(DuplicateViewModelPolicy.Allow);

        Assert.Same(first, await Open(DuplicateViewModelPolicy.ReturnExisting));
        Assert.Null(await Open(DuplicateViewModelPolicy.ReturnNull));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Open(DuplicateViewModelPolicy.Throw));
        Assert.Single(presenter.Shown);

        var second = await Open(DuplicateViewModelPolicy.Allow);

        Assert.NotSame(first, second);
        Assert.Equal(2, presenter.Shown.Count);
        Assert.Equal(2, presenter.ViewModelStore.Count());
    }

    [Fact]
    public async Task A_locked_lockable_command_does_not_run_twice_at_once()
    {
        var gate = new BehaviorSubject<bool>(true);
        var release = new TaskCompletionSource();
        var runs = 0;
        var save = LockableReactiveCommand.CreateFromLockableTask(async ct => { runs++; await release.Task; }, gate);
        var other = LockableReactiveCommand.CreateFromLockableTask(_ => { runs++; return Task.CompletedTask; }, gate);

        var first = save.Execute().ToTask();
        var second = save.Execute().ToTask();
        await other.Execute().ToTask();

        Assert.Equal(1, runs);
        Assert.False(await save.CanExecute.FirstAsync());
        Assert.False(await other.CanExecute.FirstAsync());

        release.SetResult();
        await first;
        await second;

        // The lock is let go on the command's scheduler, which the started program may have made another thread's.
        Assert.True(await save.CanExecute.Where(it => it).FirstAsync().Timeout(TimeSpan.FromSeconds(5)));
        await save.Execute().ToTask();
        Assert.Equal(2, runs);
    }
}
