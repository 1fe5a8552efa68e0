namespace LordaLin.Imms.Views;

/// <summary>
/// Finds the view type that shows a view-model type.
/// </summary>
public interface IViewTypeResolver
{
	/// <summary>
	/// Returns null when no view type matches (or none passes the predicate).
	/// </summary>
	Type? ResolveViewType(Type viewModelType, Predicate<Type>? predicate = null);
}
