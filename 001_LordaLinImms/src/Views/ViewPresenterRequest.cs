/*
 * Base for presenter requests. Each instance takes a process-wide sequential Id that ToString
 * shows for diagnostics, and carries optional options.
 */
namespace LordaLin.Imms.Views;

public abstract class ViewPresenterRequest : IViewPresenterRequest
{
	#region Diagnostic support

	private static int nextId = 0;

	#endregion

	#region Options

	public IViewPresenterOptions Options { get; }

	#endregion

	#region IViewPresenterRequest implementation

	/// <summary>
	/// Interlocked keeps ids unique across threads; the first request gets 1.
	/// </summary>
	public int Id { get; } = Interlocked.Increment(ref nextId);

	#endregion

	protected ViewPresenterRequest(IViewPresenterOptions options = null)
	{
		Options = options;
	}

	public override string ToString() { return $"{GetType().FullName}[#{Id}]"; }
}

public abstract class ViewPresenterRequest<TResult> : ViewPresenterRequest, IViewPresenterRequest<TResult>
{
	protected ViewPresenterRequest(IViewPresenterOptions options = null) : base(options) { }
}
