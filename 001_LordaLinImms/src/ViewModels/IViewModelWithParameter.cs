namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view-model opened with a parameter; the factory hands the request's parameter to SetParameter.
/// </summary>
public interface IViewModelWithParameter<in TParameter> : IViewModel
{
	void SetParameter(TParameter parameter);
}
