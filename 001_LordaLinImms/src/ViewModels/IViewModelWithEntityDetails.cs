namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Marks a list view-model whose rows open an entity's details.
/// </summary>
public interface IViewModelWithEntityDetails : IViewModel
{
}
