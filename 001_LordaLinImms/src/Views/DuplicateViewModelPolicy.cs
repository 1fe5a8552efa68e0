namespace LordaLin.Imms.Views;

/// <summary>
/// What the presenter does when a view-model of the requested type is already in its store.
/// Allow is the default (0): options that are left out or not set allow a duplicate.
/// </summary>
public enum DuplicateViewModelPolicy
{
	/// <summary>Open another one.</summary>
	Allow,
	/// <summary>Return the one already open.</summary>
	ReturnExisting,
	/// <summary>Open nothing and return null.</summary>
	ReturnNull,
	/// <summary>Throw InvalidOperationException.</summary>
	Throw,
	/// <summary>No policy of its own; ViewPresenterOptionsProvider gives no options for it.</summary>
	AsParent,
	Ignore,
}
