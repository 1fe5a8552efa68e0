namespace LordaLin.Imms.Client;

/// <summary>
/// Base exception type for errors that occur while accessing OAuth secure storage.
/// </summary>
public class OAuthSecureStorageException : InvalidOperationException
{
	/// <summary>
	/// Initializes a new instance of the <see cref="OAuthSecureStorageException"/> class.
	/// </summary>
	/// <param name="message">The error message.</param>
	/// <param name="operation">The storage operation that failed.</param>
	/// <param name="storageKey">The storage key associated with the operation.</param>
	/// <param name="statusCode">The storage-specific status code.</param>
	/// <param name="innerException">The underlying exception, if any.</param>
	public OAuthSecureStorageException(string message, string operation, string storageKey, string statusCode, Exception? innerException = null)
		: base(message, innerException)
	{
		// All three details are required, so each null is rejected with the matching parameter
		// name instead of being stored.
		Operation = operation ?? throw new ArgumentNullException(nameof(operation));
		StorageKey = storageKey ?? throw new ArgumentNullException(nameof(storageKey));
		// The status code is kept as a string so that each platform can report its own code
		// format.
		StatusCode = statusCode ?? throw new ArgumentNullException(nameof(statusCode));
	}

	/// <summary>
	/// Gets the storage operation that failed.
	/// </summary>
	public string Operation { get; }

	/// <summary>
	/// Gets the storage key associated with the failure.
	/// </summary>
	public string StorageKey { get; }

	/// <summary>
	/// Gets the storage-specific status code reported by the platform.
	/// </summary>
	public string StatusCode { get; }
}

/// <summary>
/// Exception indicating that OAuth secure storage is unavailable on the current device.
/// </summary>
public sealed class OAuthSecureStorageUnavailableException : OAuthSecureStorageException
{
	/// <summary>
	/// Initializes a new instance of the <see cref="OAuthSecureStorageUnavailableException"/> class.
	/// </summary>
	/// <param name="operation">The storage operation that failed.</param>
	/// <param name="storageKey">The storage key associated with the operation.</param>
	/// <param name="statusCode">The storage-specific status code.</param>
	/// <param name="innerException">The underlying exception, if any.</param>
	public OAuthSecureStorageUnavailableException(string operation, string storageKey, string statusCode, Exception? innerException = null)
		: base("OAuth secure storage is unavailable.", operation, storageKey, statusCode, innerException)
	{
	}
}
