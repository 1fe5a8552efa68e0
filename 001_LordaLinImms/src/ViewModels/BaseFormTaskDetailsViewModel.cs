/*
 * Base view model for a form task's details screen. SetParameter copies the entity id, the form
 * task id and the button location from the navigation parameter. Subclasses supply GetTitleAsync
 * and Navigate. The first time the view is created, the title load starts without being awaited
 * and Navigate runs right after. The initialized flag keeps that from repeating on later view
 * creations of the same instance.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseFormTaskDetailsViewModel : ViewModelWithBackStack<BaseFormTaskDetailsViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long EntityId { get; set; }

        public long FormTaskId { get; set; }

        public Point FormButtonLocation { get; set; }
    }

    /// <summary>
    /// Stays false until Navigate has returned, so a Navigate that throws leaves it unset and the
    /// next view creation tries again.
    /// </summary>
    private bool initialized;

    protected long EntityId;
    protected long FormTaskId;

    [Reactive]
    private string title;

    protected abstract Task GetTitleAsync(CancellationToken ct = default);

    protected abstract void Navigate();

    public Point FormButtonLocation { get; private set; }

    protected BaseFormTaskDetailsViewModel(IViewModelNavigator navigator) : base(navigator)
    {
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        EntityId = parameter.EntityId;
        FormTaskId = parameter.FormTaskId;
        FormButtonLocation = parameter.FormButtonLocation;
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        if (initialized)
        {
            return;
        }

        // Not awaited, so Navigate can run before Title has a value.
        GetTitleAsync().RunAndForget();
        Navigate();

        initialized = true;
    }
}
