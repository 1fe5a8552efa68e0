/*
 * Creates, opens and removes temporary JSON chunk files under the system temp folder, and
 * restricts them to the owning user on non-Windows systems. CreatePath only builds a file name;
 * CreateFile then creates the file, and DeleteFiles or TryDelete remove it afterwards.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

internal static class StreamingImportStaging
{
	private const UnixFileMode OwnerOnlyDirectoryMode =
		UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;
	private const UnixFileMode OwnerOnlyFileMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;

	public static string CreatePath(string directoryName, string filePrefix)
	{
		var directory = Path.Combine(Path.GetTempPath(), directoryName);
		Directory.CreateDirectory(directory);
		if (!OperatingSystem.IsWindows())
			File.SetUnixFileMode(directory, OwnerOnlyDirectoryMode);

		// The GUID in N format is 32 hex digits with no hyphens, which keeps each name unique.
		return Path.Combine(directory, $"{filePrefix}-{Guid.NewGuid():N}.json");
	}

	public static FileStream CreateFile(string path, FileOptions options = FileOptions.None)
	{
		// CreateNew throws if the path already exists instead of overwriting that file.
		var streamOptions = new FileStreamOptions
		{
			Mode = FileMode.CreateNew,
			Access = FileAccess.Write,
			Share = FileShare.None,
			Options = options,
		};

		if (!OperatingSystem.IsWindows())
			streamOptions.UnixCreateMode = OwnerOnlyFileMode;

		return new FileStream(path, streamOptions);
	}

	public static void DeleteFiles(IEnumerable<string>? paths, ILogger logger, string scope)
	{
		if (paths is null)
			return;

		foreach (var path in paths)
		{
			if (TryDelete(path, out var exception))
				continue;

			logger.LogWarning(exception, "Unable to delete temporary {Scope} chunk file {Path}.", scope, path);
		}
	}

	/// <summary>
	/// Only IO and access errors are caught and returned through the out parameter; other
	/// exceptions propagate.
	/// </summary>
	public static bool TryDelete(string path, out Exception? exception)
	{
		try
		{
			File.Delete(path);
			exception = null;
			return true;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			exception = ex;
			return false;
		}
	}
}
