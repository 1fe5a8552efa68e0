/*
 * A list row for a work activity state that tracks the view model's current WorkActivity. On each
 * change it bolds its name when its own model is that activity and shows the flag view for an
 * all-work activity. Once the model's data calculation has finished, it fills in the completed
 * count, the progress and the percentage. The status color is copied from the model once, at
 * construction.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public class WorkActivityStateItem : WorkActivityListItem
{
    private bool isFlagViewVisible;
    private int completedItemsProgress;
    private int statusArgbColor;
    private FontWeight nameFontWeight = FontWeights.Normal;
    private string completedItems = string.Empty;
    private string completedItemsPercentage = string.Empty;

    #region Public Properties

    public bool IsFlagViewVisible { get => isFlagViewVisible; set => SetProperty(ref isFlagViewVisible, value); }

    public int StatusArgbColor { get => statusArgbColor; set => SetProperty(ref statusArgbColor, value); }

    public FontWeight NameFontWeight { get => nameFontWeight; set => SetProperty(ref nameFontWeight, value); }

    public string CompletedItems { get => completedItems; set => SetProperty(ref completedItems, value); }

    public int CompletedItemsProgress { get => completedItemsProgress; set => SetProperty(ref completedItemsProgress, value); }

    public string CompletedItemsPercentage { get => completedItemsPercentage; set => SetProperty(ref completedItemsPercentage, value); }

    #endregion

    public WorkActivityStateItem(BaseFilterStateModel model, WorkActivityListViewModel viewModel,
        Action<BaseFilterStateModel> onItemClickedAction) : base(model, onItemClickedAction)
    {
        // WhenAnyValue emits the current activity at once, so the row is set up before any change.
        viewModel
            .WhenAnyValue(vm => vm.Model.WorkActivity)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateWorkActivityDetails)
            .DisposeWith(Disposables);

        StatusArgbColor = model.StatusArgbColor;
    }

    private void UpdateWorkActivityDetails(WorkActivity activity)
    {
        // Only work activity models can match the selected activity; other models keep whatever
        // weight they have.
        if (Model is WorkActivityListModel.WorkActivityModel workActivityModel)
        {
             NameFontWeight = workActivityModel.WorkActivity == activity
                ? FontWeights.SemiBold : FontWeights.Normal;
        }

        IsFlagViewVisible = activity.IsAllWork;
        SetupProgress();
    }

    private void SetupProgress()
    {
        if (Model.IsDataCalculationComplete)
        {
            SetItemsProgress();
        }
        else
        {
            // Until the calculation finishes, the values wait for IsDataCalculationComplete to
            // turn true; updates to false are filtered out.
            Model
                .WhenAnyValue(m => m.IsDataCalculationComplete).Where(it => it)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SetItemsProgress())
                .DisposeWith(Disposables);
        }
    }

    protected virtual void SetItemsProgress()
    {
        // For example, 3 of 8 done gives "3/8".
        CompletedItems = $"{Model.CompletedItemsCount}/{Model.TotalItemsCount}";
        CompletedItemsProgress = CalculateProgressValue(Model.TotalItemsCount, Model.CompletedItemsCount);
        CompletedItemsPercentage = Model.CompletedItemsPercentage;
    }


    /// <summary>
    /// The result is an integer percent, truncated, and an empty total returns 0 to avoid dividing
    /// by zero. For 3 of 8, 100*3/8 gives 37.
    /// </summary>
    protected static int CalculateProgressValue(int totalCount, int count) =>
        totalCount == 0 ? 0 : 100 * count / totalCount;
}
