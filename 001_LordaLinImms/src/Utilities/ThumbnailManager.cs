/*
 * Starts thumbnail generation for a batch of file metadata on the thread pool. Each call builds a
 * new CreateThumbnailAction from the injected file manager and event bus and runs it. The returned
 * task completes when that action finishes.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

public class ThumbnailManager : IThumbnailManager
{
    private readonly IFileManager fileManager;
    private readonly IEventBus eventBus;

    public ThumbnailManager(IFileManager fileManager, IEventBus eventBus)
    {
        this.fileManager = fileManager;
        this.eventBus = eventBus;
    }

    public Task CreateThumbnailsAsync(ICollection<FileMetaData> fileMetaData, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(fileMetaData);
        // If the token is already cancelled when Task.Run schedules the work, the task ends
        // cancelled without creating the action.
        return Task.Run(async () =>
        {
            var action = new CreateThumbnailAction(fileMetaData, fileManager, eventBus);
            await action.Execute(ct);
        }, ct);
    }
}
