/*
 * Checks that a stream holds a loadable SPLNX document. It copies the stream to a uniquely named
 * cache file, reopens that file and loads it without the image. The result is true when loading
 * returns a document.
 */
using Microsoft.Maui.Storage;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteSplnxValidator : IRemoteSplnxValidator
{
	private readonly IFileSystem fileSystem;

	public RemoteSplnxValidator(IFileSystem? fileSystem = null)
	{
		this.fileSystem = fileSystem ?? App.Essentials.Get<IFileSystem>();
	}

	public async Task<bool> IsValidAsync(Stream stream, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(stream);

		// A new GUID name keeps concurrent validations from sharing one file.
		string tempPath = Path.Combine(this.fileSystem.CacheDirectory, $"{Guid.NewGuid():N}.splnx");

		try
		{
			await using (FileStream file = File.Create(tempPath))
			{
				await StreamExtensions.SafeCopyToAsync(stream, file, ct);
			}

			// The write handle is closed by the block above before reopening, and this handle is
			// disposed when the try block exits, before the finally deletes the file.
			await using FileStream read = File.OpenRead(tempPath);
			// The backing image is skipped; the check is only that the document loads.
			SplnxDocumentModel? doc = await SplnxDocumentModel.LoadAsync(read, loadImage: false, ct: ct);

			return doc is not null;
		}
		finally
		{
			// The copy is removed whether loading succeeds, returns null or throws, including on
			// cancellation.
			if (File.Exists(tempPath))
			{
				File.Delete(tempPath);
			}
		}
	}
}
