/*
 * Abstract base for the details view of one entity state update, with each subclass supplying
 * Navigate. SetParameter stores the update id and form button location. Once the view is created,
 * it loads the update's transition name as its title in the background and starts Navigate.
 * CloseWindow either steps back and closes the linked list view model, or closes itself through
 * the navigator.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;
using TaskExtensions = System.Threading.Tasks.TaskExtensions;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseStateUpdateDetailsViewModel : ViewModelWithBackStack<BaseStateUpdateDetailsViewModel.Parameter>
{
  private readonly IDataActionExecutor dataActionExecutor;

  protected long EntityUpdateId;
  protected BaseStateUpdateDetailsListViewModel BaseStateUpdateDetailsListViewModel;

  [Reactive]
  private string title;
  public Point FormButtonLocation { get; private set; }

  protected abstract Task Navigate(CancellationToken ct = default);

  protected BaseStateUpdateDetailsViewModel(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator)
    : base(navigator)
  {
    this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
  }

  public override void SetParameter(Parameter parameter)
  {
    base.SetParameter(parameter);

    EntityUpdateId = parameter.EntityUpdateId;
    FormButtonLocation = parameter.FormButtonLocation;
  }

  protected override void OnViewCreated(ViewStateFlags flags)
  {
    base.OnViewCreated(flags);

    GetTitleAsync().RunAndForget();
    // Navigate is started without being awaited, so OnViewCreated returns while navigation and the
    // title query may still be running together.
    Navigate();
  }

  public void CloseWindow()
  {
    // Back navigation is used only when the back stack allows it and a list view model is linked;
    // otherwise this view model closes itself.
    if (CanGoBack && BaseStateUpdateDetailsListViewModel != null)
    {
      // The list's close runs in the background before the back command is invoked.
      BaseStateUpdateDetailsListViewModel.Close().RunAndForget();
      GoBackCommand.InvokeCommand();
    }
    else
    {
      Navigator.Close(this).RunAndForget();
    }
  }

  /// <summary>
  /// Finds the EntityUpdateWithState row whose Id equals EntityUpdateId and projects its transition
  /// name. FirstOrDefaultAsync yields null when no row matches, and Title then holds null.
  /// </summary>
  private async Task GetTitleAsync(CancellationToken ct = default)
  {
    Title = await dataActionExecutor.Run(
      async (DataContext dc, CancellationToken ct) =>
        await dc
          .Set<EntityUpdateWithState>()
          .Where(it => it.Id == EntityUpdateId)
          .Select(it => it.StateUpdate.Transition.Name)
          .FirstOrDefaultAsync(ct),
      ct);
  }

  #nullable disable
  /// <summary>
  /// Parameter whose two values SetParameter copies into fields.
  /// </summary>
  public sealed class Parameter : ViewModelBackStackParameter
  {
    public long EntityUpdateId { get; set; }

    public Point FormButtonLocation { get; set; }
  }
}
