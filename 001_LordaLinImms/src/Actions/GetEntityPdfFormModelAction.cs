/*
 * Builds the model that a PDF form view needs for one entity. It looks up the entity's task and
 * resolves local paths for the downloaded PDF and XFDF annotations through the file manager. In
 * copy mode it takes the annotations from the last completed task and writes a copy without stamps
 * into the user session folder. In clear mode it hides them. Preload data, page number, auto-save
 * flags and an auto-save header from the previous entity are added next. SetupModelAsync and the
 * auto-save path then complete the model, and the timing and file sizes are logged.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LordaLin.Imms.Actions;

public sealed class GetEntityPdfFormModelAction<TEntity> : IDataAction<EntityPdfFormModel>
	where TEntity : IPdfFormEntity
{
	private readonly ILogger logger = Logging.GetLogger<GetEntityPdfFormModelAction<TEntity>>();
	private const string TypeName = nameof(GetEntityPdfFormModelAction<TEntity>);

	public required IHasUserSession HasUserSession { get; init; }
	public required IFormAutoSaveManager FormAutoSaveManager { get; init; }

	public required TEntity Entity { get; init; }

	public TransitionDetailsModel? TransitionDetails { get; init; }

	public required IFileManager FileManager { get; init; }

	public required bool IsEditable { get; init; }
	public required bool CanExecuteAction { get; init; }

	public bool IsCleared { get; init; }
	public bool IsCopied { get; init; }
	public bool ForcePreload { get; init; }
	public bool IsBulk { get; init; }

	/// <summary>
	/// Fixed file in the session folder that receives the XFDF with stamps removed when copying, so
	/// each copy overwrites the last.
	/// </summary>
	private string XfdfLocalPath => Path.Combine(HasUserSession.UserSession.Path, AppConstants.XfdfLocalFileName);

	public async Task<EntityPdfFormModel> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		long startingTimestamp = Stopwatch.GetTimestamp();

		logger.LogInformation("Executing {TypeName} ...", TypeName);

		Data.Entities.Task? task = await Entity.GetTaskAsync(dc, ct);

		if (task is null)
		{
			logger.LogWarning("Task with Id: {EntityId} is not available", Entity.EntityId);
			// Callers get null when the entity has no task, and nothing else is resolved.
			return null;
		}

		string? pdfLocalPath = null;
		bool isPdfDownloaded = false;

		FileMetaData? pdfFileMetaData = await Entity.GetPdfFileMetaDataAsync(dc, ct);

		// Files are addressed by digest, so a path is set whenever a digest exists, even if the
		// file is not on disk yet.
		if (pdfFileMetaData?.Digest is not null)
		{
			pdfLocalPath = FileManager.GetPath(FileManagerType.File, pdfFileMetaData.Digest);
			isPdfDownloaded = FileManager.Exists(FileManagerType.File, pdfFileMetaData.Digest);
		}

		string? xfdfLocalPath = null;
		bool xfdfExists = false;

		FileMetaData? xfdfFileMetaData = IsCopied ? await Entity.GetXfdfFileMetaDataFromLastCompletedTaskAsync(dc, ct) : await Entity.GetXfdfFileMetaDataAsync(dc, ct);

		if (xfdfFileMetaData?.Digest is not null)
		{
			xfdfLocalPath = FileManager.GetPath(FileManagerType.File, xfdfFileMetaData.Digest);
			xfdfExists = FileManager.Exists(FileManagerType.File, xfdfFileMetaData.Digest);

			if (IsCopied)
			{
				try
				{
					XDocument xfdf = XDocument.Load(xfdfLocalPath);

					XNamespace xfdfNamespace = "http://ns.adobe.com/xfdf/";

					// Removes every stamp element in the XFDF namespace, so stamps from the
					// earlier task are not carried into the copied form.
					xfdf.Descendants(xfdfNamespace + "stamp").Remove();

					xfdf.Save(XfdfLocalPath);

					xfdfLocalPath = XfdfLocalPath;
				}
				catch (Exception ex)
				{
					// If loading or saving fails, the session copy is deleted and xfdfLocalPath
					// keeps the original digest path, so the form falls back to the unmodified
					// annotations.
					try
					{
						File.Delete(XfdfLocalPath);
					}
					catch
					{
						// no action required
					}

					ex.OnIgnoredException();
				}
			}
		}

		// Clearing hides the XFDF path and download flag so the form opens without annotations,
		// and each export path is a new GUID-named file in the session folder.
		EntityPdfFormModel model = new EntityPdfFormModel
		{
			Entity = Entity,
			TransitionDetails = TransitionDetails,
			PdfPath = pdfLocalPath,
			IsPdfDownloaded = isPdfDownloaded,
			XfdfPath = IsCleared ? null : xfdfLocalPath,
			IsXfdfDownloaded = !IsCleared && xfdfExists,
			ExportedXfdfPath = Path.Combine(HasUserSession.UserSession.Path, Guid.NewGuid().ToString()),
			ExportedPdfPath = Path.Combine(HasUserSession.UserSession.Path, Guid.NewGuid().ToString()),
		};

		// Preload data is fetched only for open tasks, or when copying, clearing or forcing a
		// preload. Any other case gets an empty dictionary.
		if (task.Status != TaskStatus.Open && !IsCopied && !IsCleared && !ForcePreload)
		{
			model.PreloadData = new Dictionary<string, object>();
		}
		else
		{
			model.PreloadData = await Entity.GetPreloadDataAsync(dc, ct: ct);
		}

		model.PageNumber = await Entity.GetFormPageAsync(dc, ct);

		// Clearing or copying makes the form reload and starts auto-save as already initialised
		// and active.
		model.ShouldReloadForm = IsCleared || IsCopied;
		model.AutoSaveInitialized = IsCleared || IsCopied;
		model.ShouldAutoSave = IsCleared || IsCopied;

		IBaseFormEntity previousEntity = await Entity.GetPreviousEntityAsync(dc, ct);

		// A previous PDF form entity is kept only when its XFDF digest exists on disk. Otherwise
		// it is dropped, and no auto-save header is built.
		if (previousEntity is IPdfFormEntity previousPdfFormEntity)
		{
			var digest = (await previousPdfFormEntity.GetXfdfFileMetaDataAsync(dc, ct))?.Digest;

			if (digest is null || !FileManager.Exists(FileManagerType.File, digest))
			{
				previousEntity = null;
			}
		}

		string? parentEntityName = previousEntity is not null ? await previousEntity.GetParentEntityNameAsync(dc, ct) : null;
		// A parent name of "Pump A" gives "{Item}: Pump A", while a null or blank name gives no
		// header.
		string? autoSaveHeader = !string.IsNullOrWhiteSpace(parentEntityName) ? $"{AppResources.Item}: {parentEntityName}" : null;

		await model.SetupModelAsync(dc, IsEditable, CanExecuteAction, IsBulk, autoSaveHeader, ct);

		// The auto-save key is read after SetupModelAsync, and the path is assigned only when its
		// directory can be ensured.
		string? xfdfFilePath = FormAutoSaveManager.XfdfFilePath(((IAutoSave)model).AutoSaveKey);

		if (DirectoryUtils.EnsureDirectoryExistsForFile(xfdfFilePath))
		{
			model.AutoSaveXfdfPath = xfdfFilePath;
		}

		var pdfSize = GetFileSize(model.PdfPath);
		var xfdfSize = GetFileSize(model.XfdfPath);

		logger.LogInformation(
			"{TypeName} completed. EntityType: {EntityType}; TaskStatus: {TaskStatus}; IsPdfDownloaded: {IsPdfDownloaded}; IsXfdfDownloaded: {IsXfdfDownloaded}; ShouldLoadXfdf: {ShouldLoadXfdf}; PdfExists: {PdfExists}; PdfSize: {PdfSize}; XfdfExists: {XfdfExists}; XfdfSize: {XfdfSize}; PreloadCount: {PreloadCount}; PageNumber: {PageNumber}; Elapsed: {Elapsed}",
			TypeName,
			typeof(TEntity).Name,
			task.Status,
			model.IsPdfDownloaded,
			model.IsXfdfDownloaded,
			model.ShouldLoadXfdf,
			pdfSize is not null,
			pdfSize,
			xfdfSize is not null,
			xfdfSize,
			model.PreloadData?.Count ?? 0,
			model.PageNumber,
			StopwatchUtils.GetElapsedTime(startingTimestamp));

		return model;
	}

	/// <summary>
	/// Returns the file length, or null for a blank path, a missing file or any exception, so the
	/// completion log never throws here.
	/// </summary>
	static long? GetFileSize(string? path)
	{
		if (string.IsNullOrWhiteSpace(path))
			return null;

		try
		{
			var fileInfo = new FileInfo(path);
			return fileInfo.Exists ? fileInfo.Length : null;
		}
		catch
		{
			return null;
		}
	}
}
