namespace LordaLin.Imms.Client;

/// <summary>
/// Base implementation for <see cref="IOAuthTokenHandlerFilter"/> used to restrict
/// automatic OAuth access token injection to selected request URIs.
/// </summary>
public abstract class OAuthTokenHandlerFilter : IOAuthTokenHandlerFilter
{
	/// <summary>
	/// A filter that allows every request except those to the login endpoint.
	/// </summary>
	public static readonly IOAuthTokenHandlerFilter Unrestricted = Create(static _ => true);

	/// <inheritdoc />
	public virtual bool ShouldProvideAccessToken(Uri uri)
		=> uri != null && !uri.AbsolutePath.EndsWith("auth/login", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Creates a delegate-based filter implementation.
	/// </summary>
	/// <param name="shouldProvideAccessToken">A function that evaluates whether to include the token on the provided URI.</param>
	/// <returns>An <see cref="IOAuthTokenHandlerFilter"/> instance.</returns>
	public static IOAuthTokenHandlerFilter Create(Func<Uri, bool> shouldProvideAccessToken)
	{
		// The null check happens here at creation, so an invalid filter fails at once rather than
		// on the first request it checks.
		if (shouldProvideAccessToken == null)
		{
			throw new ArgumentNullException(nameof(shouldProvideAccessToken));
		}

		// The adapter always applies the base rule first, so a delegate cannot enable the token on
		// the login endpoint or on a null URI.
		return new FuncAdapter(shouldProvideAccessToken);
	}

	private sealed class FuncAdapter : OAuthTokenHandlerFilter
	{
		private readonly Func<Uri, bool> shouldProvideAccessToken;

		public FuncAdapter(Func<Uri, bool> shouldProvideAccessToken)
		{
			this.shouldProvideAccessToken = shouldProvideAccessToken;
		}

		/// <inheritdoc />
		public override bool ShouldProvideAccessToken(Uri uri)
			=> base.ShouldProvideAccessToken(uri)
				&& this.shouldProvideAccessToken.Invoke(uri);
	}
}
