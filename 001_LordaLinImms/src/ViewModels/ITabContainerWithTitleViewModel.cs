namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A tab container whose tabs carry titles (e.g. with counts) set by the view-model.
/// </summary>
public interface ITabContainerWithTitleViewModel : ITabContainerViewModel
{
}
