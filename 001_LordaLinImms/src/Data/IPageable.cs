namespace LordaLin.Imms.Data;

/// <summary>
/// Presentational Paged Request
/// </summary>
public interface IPageable
{
	/// <summary>
	/// Default page size of the paging (100).
	/// </summary>
	public const int DefaultPageSize = 100;

	/// <summary>
	/// Desired offset in pages (multiply by <see cref="PageSize"/> to get final actual offset).
	/// </summary>
	public int Page { get; }

	/// <summary>
	/// Amount of items to take
	/// </summary>
	public int PageSize { get; }

	/// <summary>
	/// Whether the operation is paginated
	/// </summary>
	public bool IsPaged => Page >= 0 && PageSize > 0;

	/// <summary>
	/// Amount of items to skip (already multipled by <see cref="PageSize"/>).
	/// </summary>
	public int Offset => IsPaged ? (Page * PageSize) : 0;
}
