/*
 * Makes thumbnails for a set of stored files, processing at most two at once, then posts one
 * ThumbnailsCreatedEvent. A file is skipped if its type is unsupported, its thumbnail already
 * exists, the source is missing, or no resize extension is known. Each image is scaled so its
 * longer side equals ThumbnailLongSideSize, keeping the aspect ratio. ImageSharp picks the encoder
 * from the path's extension, so the image is saved with that extension. It is then renamed to the
 * extension-less thumbnail path.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace LordaLin.Imms.Actions;

public sealed class CreateThumbnailAction
{
	private readonly IFileManager fileManager;
	private readonly IEnumerable<FileMetaData> files;
	private readonly IEventBus eventBus;

	private readonly ILogger logger = Logging.GetLogger<CreateThumbnailAction>();

	public CreateThumbnailAction(IEnumerable<FileMetaData> files, IFileManager fileManager, IEventBus eventBus)
	{
		this.fileManager = fileManager;
		this.files = files;
		this.eventBus = eventBus;
	}

	public async Task Execute(CancellationToken ct = default)
	{
		ParallelOptions options = new()
		{
			CancellationToken = ct,
			MaxDegreeOfParallelism = 2
		};
		// On cancellation ForEachAsync throws, so the event below is not posted.
		await Parallel.ForEachAsync(files, options, CreateThumbnailAsync);
		// The event lists the ID of every input file, including those skipped or failed. The
		// sequence is enumerated a second time here.
		await eventBus.Post(new ThumbnailsCreatedEvent(files.Select(f => f.Id)));
	}

	private async ValueTask CreateThumbnailAsync(FileMetaData file, CancellationToken ct)
	{
		if (file.ThumbnailSupported == false)
		{
			return;
		}

		// check thumb file already exists
		string thumbnailFile = fileManager.GetPath(FileManagerType.Thumbnail, file.Digest);
		if (File.Exists(thumbnailFile))
		{
			return;
		}

		string fileName = fileManager.GetPath(FileManagerType.File, file.Digest);
		if (File.Exists(fileName) == false)
		{
			return;
		}

		// Get the file extension for resize based on the mime type
		string? fileExtension = file.GetFileExtensionForImageResize();
		if (fileExtension == null)
		{
			return;
		}

		// Start image processing
		string thumbnailWithExtension;
		try
		{
			using (SixLabors.ImageSharp.Image image = await SixLabors.ImageSharp.Image.LoadAsync(fileName, ct))
			{
				// Calculate the new size
				SixLabors.ImageSharp.Size thumbnailSize = new();
				// Square images take the else branch. For example, a 4000x3000 image with a
				// long-side constant of 200 gets scale 0.05 and height round(150) = 150.
				if (image.Width > image.Height)
				{
					// Width is greater
					thumbnailSize.Width = AppConstants.ThumbnailLongSideSize;
					float scaleFactor = (float)AppConstants.ThumbnailLongSideSize / image.Width;
					thumbnailSize.Height = (int)System.Math.Round((double)(image.Height * scaleFactor));
				}
				else
				{
					// Height is greater
					thumbnailSize.Height = AppConstants.ThumbnailLongSideSize;
					float scaleFactor = (float)AppConstants.ThumbnailLongSideSize / image.Height;
					thumbnailSize.Width = (int)System.Math.Round((double)(image.Width * scaleFactor));
				}

				// Resize
				image.Mutate(x => x.Resize(thumbnailSize));

				// target file
				thumbnailWithExtension = thumbnailFile + fileExtension;

				// Save
				await image.SaveAsync(thumbnailWithExtension, ct);
			}
		}
		catch (Exception exception)
		{
			// Cancellation ends quietly; any other error is reported as ignored. In both cases the
			// rename below is skipped.
			if (exception is TaskCanceledException)
			{
				return;
			}

			ExceptionHandler.OnIgnoredException(exception);
			return;
		}

		// Move the file under its name without the extension
		try
		{
			// File.Move without overwrite throws if the target already exists, for example one
			// created by a concurrent run. The catch then removes the extension copy.
			File.Move(thumbnailWithExtension, thumbnailFile);
		}
		catch
		{
			// NOTE: Do NOT rely on the thumb for the rest of the processing
			logger.LogError("Thumbnail file move failed during creation. Target filename: {ThumbnailFile}", thumbnailFile);
			File.Delete(thumbnailWithExtension);
		}
	}
}
