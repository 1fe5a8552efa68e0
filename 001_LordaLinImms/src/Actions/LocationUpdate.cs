/*
 * Supports editing a location and its custom-field values. The snapshot exposes the server
 * action's EAV value lists under their base DTO types. The local action loads the location with
 * its details and custom-field values, copies the description from a model, and folds edited
 * custom fields into a LocationEdit action. The steps run in this order: file digests are
 * pre-processed, existing values are updated by Uuid, the fields are built into the action, and
 * its file values are then replaced.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class LocationUpdateSnapshot<TServerAction>
    : EntityUpdateSnapshot<TServerAction>
    , IHasActionWithEavValues
    where TServerAction : EntityEavEditAction<
        Location_MDTO
        , LocationAttributeString_DTO
        , LocationAttributeLong_DTO
        , LocationAttributeDouble_DTO
        , LocationAttributeChoice_DTO
        , LocationAttributeDatetime_DTO
        , LocationAttributeFile_DTO
    >
{
    /// <summary>
    /// Each list property casts the action's typed DTOs into a new list of the base EAV type, so
    /// edits to it leave the action unchanged; it is null when Action or the list is null.
    /// </summary>
    public IList<EavChoiceValue_DTO>? ChoiceValues => Action?.ChoiceValues?.Cast<EavChoiceValue_DTO>().ToList();
    public IList<EavDatetime_DTO>? DatetimeValues => Action?.DatetimeValues?.Cast<EavDatetime_DTO>().ToList();
    public IList<EavDouble_DTO>? DoubleValues => Action?.DoubleValues?.Cast<EavDouble_DTO>().ToList();
    public IList<EavLong_DTO>? LongValues => Action?.LongValues?.Cast<EavLong_DTO>().ToList();
    public IList<EavString_DTO>? StringValues => Action?.StringValues?.Cast<EavString_DTO>().ToList();
    public IList<EavFile_DTO>? FileValues => Action?.FileValues?.Cast<EavFile_DTO>().ToList();
    /// <summary>
    /// Unlike its neighbours, this returns the action's own list rather than a copy.
    /// </summary>
    public IList<EavValue_DTO>? DeletedValues => Action?.DeletedValues;
    public IList<EavFile_DTO>? DeletedFileValues => Action?.DeletedFileValues?.Cast<EavFile_DTO>().ToList();

    public void UpdateFileValues(
        IEnumerable<EavFile_DTO> files
    )
    {
        if (Action?.FileValues is null)
            return;

        // Keeps only file values whose Uuid is in files; with action uuids a, b, c and files a, c,
        // the result is a, c, and an empty files clears them all.
        var fileUuids = files.Select(it => it.Uuid).ToHashSet();

        Action.FileValues = Action.FileValues
            .Where(it => fileUuids.Contains(it.Uuid))
            .ToList();
    }
}

public abstract class LocationUpdateLocalAction<TServerAction, TSnapshot>(
    IHasUserSession hasUserSession,
    IFileManager fileManager
)
    : EntityUpdateLocalAction<TSnapshot>(
        hasUserSession, fileManager
    )
    where TServerAction : EntityEavEditAction<
        Location_MDTO
        , LocationAttributeString_DTO
        , LocationAttributeLong_DTO
        , LocationAttributeDouble_DTO
        , LocationAttributeChoice_DTO
        , LocationAttributeDatetime_DTO
        , LocationAttributeFile_DTO
    >
    where TSnapshot : LocationUpdateSnapshot<TServerAction>
{
    protected virtual Task<Location> LoadLocationAsync(
        DataContext dc,
        CancellationToken ct
    )
    {
        // FirstAsync throws when no location has EntityId.
        return dc
            .Set<Location>()
            .GetLocationDetails()
            .GetCustomFieldValues()
            .FirstAsync(it => it.Id == EntityId, ct);
    }
    protected Task UpdateLocationFromModel(
        DataContext dc,
        Location location,
        LocationUpdateModel model,
        CancellationToken ct
    )
    {
        // Only the description is copied from the model.
        location.Description = model.Description;

        return Task.CompletedTask;
    }
    protected virtual async Task ProcessCustomFieldsAsync(
        DataContext dc,
        Location location,
        LocationEdit action,
        CancellationToken ct
    )
    {
        // Flattens every group's fields into one array; a null CustomFields gives an empty array
        // and skips all processing.
        var customFields = CustomFields?
            .GroupTypeMap
            .SelectMany(it => it.Value)
            .ToArray() ?? [];

        if (customFields.Any())
        {
            await PreProcessCustomFieldFileDigestsAsync(
                dc, customFields, false, ct
            );

            // Indexes current values by Uuid, dropping blank Uuids and keeping the first value
            // when a Uuid repeats.
            var existingCustomFieldValues = location
                .GetCustomFieldValues()
                .Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
                .GroupBy(it => it.Uuid)
                .Where(it => it.Any())
                .ToDictionary(it => it.Key!, it => it.First());

            await UpdateCustomFieldsAsync(
                dc
                , existingCustomFieldValues
                , customFields
                , it => it.ToLocationAttributeValue(location)
                , ct
            );

            new LocationUpdateActionBuilder(action)
                .AddRange(customFields)
                .Build();

            // Runs after the builder, replacing the action's file values with what
            // GetNewFileValues returns for these fields.
            action.FileValues = this
                .GetNewFileValues<LocationAttributeFile_DTO>(
                    action.FileValues, customFields
                );
        }
    }
}
