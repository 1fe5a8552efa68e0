/*
 * Copies the saved form data of one template task into other tasks that share its form revision,
 * then records the changes. CopyFormDataAsync shows a progress display and chooses the native or
 * PDF path by revision type. Both paths load the template task, build each target's form model
 * through GetEntityFormModelAsync, and apply the template's status, reason, comment and PM result
 * through the form action manager. Each path posts the gathered updates as one
 * UpdatesCreatedEvent. The PDF path writes temporary data and PDF files, which SaveFile stores by
 * hash and then deletes.
 */
namespace LordaLin.Imms.Utilities;

public sealed partial class BulkActionFormManager
{
    private async Task CopyFormDataAsync(DataContext dc, WorkFormRevision baseRevision, long templateTaskId, IEnumerable<TaskModel> taskModels, bool isPmTask, CancellationToken ct)
    {
        // The progress display is disposed when the method leaves, including when a copy throws.
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        pc.Report(AppResources.CopyingData);
        switch (baseRevision)
        {
            case WorkFormNativeRevision:
                await CopyNativeFormDataAsync(dc, templateTaskId, taskModels, isPmTask, pc, ct);
                break;
            case WorkFormPDFRevision:
                await CopyPdfFormDataAsync(dc, templateTaskId, taskModels, isPmTask, pc, ct);
                break;
            case WorkFormPowerDBRevision:
                throw new NotImplementedException();
            default:
                throw new ArgumentOutOfRangeException(nameof(baseRevision), baseRevision, null);
        }
    }

    private async Task CopyNativeFormDataAsync(DataContext dc, long templateTaskId, IEnumerable<TaskModel> taskModels, bool isPmTask, ProgressContext pc, CancellationToken ct)
    {
        // When isPmTask is set, the template is loaded as a PM task so its FormResult is available
        // below; otherwise the plain task query is used.
        var templateTask = isPmTask ? (await GetPmTaskAsync(dc, templateTaskId, ct)).pmTask! : await GetTaskAsync(dc, templateTaskId, ct);
        // A template without form data or status has nothing to copy, and returning here posts no
        // event.
        if (templateTask.FormData == null || templateTask.Status == null)
        {
            return;
        }

        // Field values come from a fresh untracked query of the template's native data, and a
        // missing row throws instead of being skipped.
        var templateData = await dc.Set<WorkFormNativeData>().GetFormFieldValues()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == templateTask.FormData.Id, ct) ?? throw new InvalidOperationException("templateData");

        var fieldValues = templateData.GetFormFieldValues();
        var updatesActionData = new List<UpdateActionData>();
        foreach (var taskModel in taskModels)
        {
            pc.Report($"{AppResources.Copying} {templateTask.Name} {AppResources.DataToLowercase} {taskModel.Entity.Name}");
            // Targets whose form model is not native are skipped silently.
            if (await GetEntityFormModelAsync(dc, taskModel.Task, ct) is EntityNativeFormModel model)
            {
                var typeAttributes = await model.Entity.GetTypeAttributesAsync(dc, ct);
                var preloadData = await model.Entity.GetPreloadDataAsync(dc, ct: ct);
                var customFields = new List<CustomField>();
                // Only attributes whose records pass HasFullRecordData become fields; any others
                // are left out of the copied form.
                foreach (var typeAttribute in typeAttributes.Where(it => it.Attribute.HasFullRecordData()))
                {
                    var cf = typeAttribute.ToCustomFieldTypeAttributeModel(typeAttribute.Section, true);
                    var cfValues = fieldValues.CustomFieldValues(typeAttribute.Attribute, fileManager);
                    // For string attributes bound to a FieldPath, the template's values are
                    // dropped and replaced by the target entity's own preload value under that
                    // path, so entity-specific text is not copied across; with no preload value
                    // the field falls through to the default step below.
                    if (cf.Attribute is WorkFormAttributeDefinition { FieldPath: not null } definition && cf.Attribute.Datatype == EavDatatype.String)
                    {
                        cfValues.Clear();
                        if (preloadData.TryGetValue(definition.FieldPath, out var value))
                        {
                            cfValues.Add(new CustomFieldValue
                            {
                                Attribute = typeAttribute.Attribute,
                                Uuid = Guid.NewGuid().ToString(),
                                IsDefault = true,
                                Value = value,
                                OldValue = value,
                            });
                        }
                    }
                    // Non-file fields left without values get one default value, while file fields
                    // may stay empty.
                    if (!cf.Attribute.IsFile && !cfValues.Any())
                    {
                        cfValues.Add(cf.ToDefaultCustomFieldValue());
                    }
                    customFields.Add(new CustomField
                    {
                        TypeAttributeModel = cf,
                        Values = new ObservableCollection<CustomFieldValue>(cfValues),
                        Type = CustomFieldType.Form
                    });
                }
                // The built fields replace the model's group mapping; the status reason and
                // comments are then taken from the template.
                model.GroupTypeMap = customFields.BuildGroupMapping();
                model.StatusReason = templateTask.StatusReason;
                model.Comments = templateTask.Comment;
                // Only PM templates carry a FormResult, which is mapped through GetFormResult.
                if (isPmTask && templateTask is PMTask pmTask)
                {
                    model.Result = GetFormResult(pmTask.FormResult);
                }
                // The template's status is applied to every target, and a null result from the
                // update adds nothing.
                var updates = await formActionManager.UpdateFormData(model, templateTask.Status.Value, pc, ct);
                if (updates != null)
                {
                    updatesActionData.AddRange(updates);
                }
            }
        }
        // One event carries the updates from all targets and is posted even when the list is
        // empty.
        await eventBus.Post(new UpdatesCreatedEvent(updatesActionData));
    }

    private async Task CopyPdfFormDataAsync(DataContext dc, long templateTaskId, IEnumerable<TaskModel> taskModels, bool isPmTask, ProgressContext pc, CancellationToken ct)
    {
        var templateTask = isPmTask ? (await GetPmTaskAsync(dc, templateTaskId, ct)).pmTask! : await GetTaskAsync(dc, templateTaskId, ct);
        // A missing template, form data or revision returns here without posting an event.
        if (templateTask?.FormData?.Revision == null || templateTask.Status == null)
        {
            return;
        }

        var pdfRevision = await GetPdfRevision(dc, templateTask.FormData.Revision.Id, ct);
        // The blank PDF of the revision must exist in the file store, found by its digest; if it
        // is absent nothing is copied and no event is posted.
        if (pdfRevision?.FileMetaData?.Digest == null || !fileManager.Exists(FileManagerType.File, pdfRevision.FileMetaData.Digest))
        {
            return;
        }
        var pdfPath = fileManager.GetPath(FileManagerType.File, pdfRevision.FileMetaData.Digest);

        var templateData = await GetPdfData(dc, templateTask.FormData.Id, ct);
        // The template's filled data file must also be in the store, so the template's answers can
        // be read.
        if (templateData?.File?.Digest == null || !fileManager.Exists(FileManagerType.File, templateData.File.Digest))
        {
            return;
        }
        var templateXfdfPath = fileManager.GetPath(FileManagerType.File, templateData.File.Digest);

        var updatesActionData = new List<UpdateActionData>();
        foreach (var taskModel in taskModels.Where(taskModel => taskModel.Task != null))
        {
            var entityName = taskModel.Entity?.Name ?? AppResources.NotAvailable;
            pc.Report($"{AppResources.Copying} {templateTask.Name} {AppResources.DataToLowercase} {entityName}");
            if (await GetEntityFormModelAsync(dc, taskModel.Task, ct) is EntityPdfFormModel model)
            {
                var preloadData = await model.BaseEntity.GetPreloadDataAsync(dc, ct: ct);
                // Each target gets fresh GUID-named files under the user session path, so copies
                // for different targets do not write to the same file.
                var xfdfPath = Path.Combine(hasUserSession.UserSession.Path, Guid.NewGuid().ToString());
                // An export PDF path is made only when the target's save data includes PDF form
                // save data; otherwise it stays null.
                var exportPdfPath = model.FormSaveData?.PdfFormSaveData != null ? Path.Combine(hasUserSession.UserSession.Path, Guid.NewGuid().ToString()) : null;

                // The copy reads the blank PDF and the template data, adds the target's preload
                // data and field map, and writes the new data file and the optional export PDF.
                model.ExportedFormFields = await pdfFormBulkManager.CopyData(pdfPath, templateXfdfPath, xfdfPath, preloadData, model.FormSaveData?.GetFormFieldMap(), exportPdfPath, ct);
                // The target is updated only if the data file was written; File.Exists returns
                // false for a null path, so no export PDF is saved when none was requested.
                if (File.Exists(xfdfPath))
                {
                    if (File.Exists(exportPdfPath))
                    {
                        var exportedPdfFileMetaData = await SaveFile(exportPdfPath, "application/pdf", "form.pdf", ct);
                        if (exportedPdfFileMetaData != null)
                        {
                            model.ExportedPdfFileMetaData = exportedPdfFileMetaData;
                        }
                    }
                    // The task is updated only when the data file was stored, and SaveFile deletes
                    // the temporary file either way.
                    if (await SaveFile(xfdfPath, "application/vnd.adobe.xfdf", "data.pdf", ct) is { } exportedXfdfFileMetaData)
                    {
                        model.ExportedXfdfFileMetaData = exportedXfdfFileMetaData;
                        model.StatusReason = templateTask.StatusReason;
                        model.Comments = templateTask.Comment;
                        if (isPmTask && templateTask is PMTask pmTask)
                        {
                            model.Result = GetFormResult(pmTask.FormResult);
                        }
                        if (await formActionManager.UpdateFormData(model, templateTask.Status.Value, pc, ct) is { } updatesActionDataPart)
                        {
                            updatesActionData.AddRange(updatesActionDataPart);
                        }
                    }
                }
            }
        }
        await eventBus.Post(new UpdatesCreatedEvent(updatesActionData));
    }

    private async Task<FileMetaData?> SaveFile(string filePath, string contentType, string fileName, CancellationToken ct)
    {
        try
        {
            // The stream belongs to the try block, so it is disposed before the finally block
            // deletes the file.
            await using var stream = File.Open(filePath, FileMode.Open);
            var fileHash = fileManager.GetFileHash(stream); // if file hash already exist get previous metadata
            if (fileHash == null)
            {
                return null;
            }
            else
            {
                // Hashing read the stream to its end, so it is rewound before the same bytes are
                // saved under the hash.
                stream.Seek(0, SeekOrigin.Begin);
                await fileManager.Save(FileManagerType.File, stream, fileHash, ct);
                // Existing metadata rows for the digest are read in a separate executor call, and
                // the row with the lowest Id wins.
                var fileMetaData = await dataActionExecutor.Run((dc, ct) =>
                {
                    return dc.FindFileMetaDataByDigest(fileHash)
                    .OrderBy(it => it.Id)
                    .FirstOrDefaultAsync(ct);
                }, ct: ct);
                // With no existing row, new unsaved metadata is built, with its size read back
                // from the stored file.
                return fileMetaData ?? new FileMetaData
                {
                    ContentType = contentType,
                    Digest = fileHash,
                    LastModified = DateTime.Now,
                    OriginalName = fileName,
                    Size = fileManager.GetFileSize(FileManagerType.File, fileHash),
                }.SetThumbnailSupported();
            }
        }
        finally
        {
            // The temporary file is deleted on every exit, including a null hash or a thrown
            // error; a failed delete is passed to ExceptionHandler and not rethrown.
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
            }
        }
    }

    private static FormResult GetFormResult(WorkFormResult? workFormResult)
    {
        // A missing result maps to NotSet, Fail and Pass map directly, and any other value throws.
        if (workFormResult == null)
        {
            return FormResult.NotSet;
        }
        return workFormResult switch
        {
            WorkFormResult.Fail => FormResult.Fail,
            WorkFormResult.Pass => FormResult.Pass,
            _ => throw new ArgumentOutOfRangeException(nameof(workFormResult))
        };
    }

    private async Task<EntityBaseFormModel> GetEntityFormModelAsync(DataContext dc, Data.Entities.Task task, CancellationToken ct)
    {
        // Each task subtype is routed to its own form model loader, and the callers test the type
        // of the returned model to choose the copy path.
        return task switch
        {
            PMTask it => await formManager.GetPmTaskFormModelAsync(dc, it.Id, ct: ct),
            DeviceTask it => await formManager.GetDeviceTaskFormModelAsync(dc, it.Id, ct: ct),
            SRFormTask it => await formManager.GetCaseFormTaskFormModelAsync(dc, it.Id, ct: ct),
            WTFormTask it => await formManager.GetWorkTicketFormTaskFormModelAsync(dc, it.Id, ct: ct),
            _ => throw new NotImplementedException()
        };
    }

    private static Task<ImmsTask?> GetTaskAsync(DbContext dc, long id, CancellationToken ct)
    {
        // The revision is included because the PDF path checks FormData.Revision; the row is
        // untracked.
        return dc.Set<ImmsTask>()
            .Include(it => it.FormData.Revision)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    private static Task<WorkFormPDFRevision?> GetPdfRevision(DbContext dc, long id, CancellationToken ct)
    {
        // FileMetaData is included so the digest of the blank PDF can be read.
        return dc.Set<WorkFormPDFRevision>()
            .Include(it => it.Form)
            .Include(it => it.FileMetaData)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    private static Task<WorkFormPDFData?> GetPdfData(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<WorkFormPDFData>()
            .Include(it => it.File)
            .Where(it => it.Id == id)
            .AsNoTracking()
            .FirstOrDefaultAsync(ct);
    }
}
