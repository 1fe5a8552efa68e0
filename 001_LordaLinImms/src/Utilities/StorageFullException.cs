namespace LordaLin.Imms.Utilities;

/// <summary>
/// Exception thrown when device storage is full and SQLite cannot write to database.
/// </summary>
public sealed class StorageFullException : Exception
{
	/// <summary>
	/// The default message lets callers throw this without supplying text.
	/// </summary>
	public StorageFullException() : base("Device storage is full. SQLite cannot write to the database.")
	{
	}

	public StorageFullException(string message) : base(message)
	{
	}

	public StorageFullException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
