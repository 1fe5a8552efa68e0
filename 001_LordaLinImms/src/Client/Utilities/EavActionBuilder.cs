using System;
using System.Collections.Generic;
using System.Linq;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Client.Utilities;

/// <summary>
/// Turns the values of custom fields into EAV transfer objects, one concrete DTO type per value kind,
/// and hands each one to AddValue or AddDeletedValue; the derived builders decide where they go on
/// the action.
/// </summary>
public abstract class EavActionBuilder<TAction, E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV,
    FILE_EAV>
    where TAction : EntityEditAction<E>
    where E : EntityWithId_DTO, new()
    where STRING_EAV : EavString_DTO, new()
    where LONG_EAV : EavLong_DTO, new()
    where DOUBLE_EAV : EavDouble_DTO, new()
    where CHOICE_EAV : EavChoiceValue_DTO, new()
    where DATETIME_EAV : EavDatetime_DTO, new()
    where FILE_EAV : EavFile_DTO, new()
{
    private readonly List<CustomField> customFields = [];

    protected EavActionBuilder(TAction action)
    {
        Action = action;
    }

    protected TAction Action { get; }

    /// <summary>
    /// A reference to the action's entity by its server id, for the values to point back at.
    /// </summary>
    protected E EntityRef => new() { Id = Action.Entity?.Id ?? 0, ReferenceOnly = true };

    public EavActionBuilder<TAction, E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV>
        AddRange(IEnumerable<CustomField> fields)
    {
        customFields.AddRange(fields);
        return this;
    }

    public TAction Build()
    {
        foreach (var customField in customFields)
        {
            foreach (var value in customField.Values.ToArray())
            {
                var type = value.Attribute.Datatype;
                if (type is null)
                {
                    continue;
                }

                if (value.IsDeleted)
                {
                    // A value never stored has nothing to delete on the server.
                    if (!value.IsNew)
                    {
                        AddDeletedValue(ToDto(value, type.Value, deleted: true));
                    }
                }
                else if (IsSent(value))
                {
                    AddValue(ToDto(value, type.Value, deleted: false), type.Value, customField);
                }
            }
        }

        return Action;
    }

    /// <summary>
    /// A submitted form carries every value it holds, default files aside.
    /// </summary>
    protected virtual bool IsSent(CustomFieldValue value) => value.HasCurrentValue() && !value.IsDefaultFile;

    protected virtual void AddValue(EavValue_DTO value, EavDatatype type, CustomField customField) =>
        AddValue(value, type);

    protected abstract void AddValue(EavValue_DTO value, EavDatatype type);

    /// <summary>
    /// Form data is sent whole, so a deleted form value is simply left out.
    /// </summary>
    protected virtual void AddDeletedValue(EavValue_DTO value)
    {
    }

    /// <summary>
    /// Puts a value in the form data's list of its kind.
    /// </summary>
    protected void AddValue(EavValue_DTO value, EavDatatype type, WorkFormNativeData_MDTO formData)
    {
        switch (value)
        {
            case WorkFormValueString_DTO it:
                (formData.StringValues ??= new List<WorkFormValueString_DTO>()).Add(it);
                break;
            case WorkFormValueLong_DTO it:
                (formData.LongValues ??= new List<WorkFormValueLong_DTO>()).Add(it);
                break;
            case WorkFormValueDouble_DTO it:
                (formData.DoubleValues ??= new List<WorkFormValueDouble_DTO>()).Add(it);
                break;
            case WorkFormValueChoice_DTO it:
                (formData.ChoiceValues ??= new List<WorkFormValueChoice_DTO>()).Add(it);
                break;
            case WorkFormValueDatetime_DTO it:
                (formData.DatetimeValues ??= new List<WorkFormValueDatetime_DTO>()).Add(it);
                break;
            case WorkFormValueFile_DTO it:
                (formData.FileValues ??= new List<WorkFormValueFile_DTO>()).Add(it);
                break;
            default:
                throw new ArgumentOutOfRangeException(type.ToString());
        }
    }

    protected void AddValue(EavValue_DTO value, EavDatatype type, WorkFormNativeData_MDTO formData,
        CustomField customField) => AddValue(value, type, formData);

    private static EavValue_DTO ToDto(CustomFieldValue value, EavDatatype type, bool deleted)
    {
        EavValue_DTO dto = type switch
        {
            EavDatatype.Boolean or EavDatatype.Long => new LONG_EAV { Value = deleted ? null : (long?)value.Value },
            EavDatatype.Choice => new CHOICE_EAV
            {
                Value = !deleted && value.Value is AttributeChoice choice
                    ? new AttributeChoice_DTO { Id = choice.SyncId.GetValueOrDefault(), ReferenceOnly = true }
                    : null
            },
            EavDatatype.Date or EavDatatype.Datetime => new DATETIME_EAV
            {
                Value = deleted ? null : (DateTime?)value.Value
            },
            EavDatatype.Double or EavDatatype.Counter => new DOUBLE_EAV
            {
                Value = deleted ? null : (double?)value.Value
            },
            EavDatatype.String or EavDatatype.Phone or EavDatatype.Url or EavDatatype.Email => new STRING_EAV
            {
                Value = deleted ? null : (string?)value.Value
            },
            EavDatatype.File or EavDatatype.Signature => new FILE_EAV
            {
                FileName = value.FileName,
                Value = ToFileDto(value.FileData ?? value.OldFileData, value.SubmitFileAsReferenceOnly)
            },
            _ => throw new ArgumentOutOfRangeException(type.ToString())
        };

        dto.Id = value.SyncId.GetValueOrDefault();
        dto.Uuid = value.Uuid;
        dto.Attribute = new EavAttribute_DTO { Id = value.Attribute.SyncId.GetValueOrDefault(), ReferenceOnly = true };
        return dto;
    }

    /// <summary>
    /// A file the server already holds goes as a reference; a new one carries its digest, which the
    /// upload step looks up in local storage.
    /// </summary>
    private static FileMetaData_DTO? ToFileDto(FileMetaData? file, bool referenceOnly) => file is null
        ? null
        : new FileMetaData_DTO
        {
            Id = file.SyncId.GetValueOrDefault(),
            ReferenceOnly = referenceOnly,
            ContentType = file.ContentType,
            Digest = file.Digest,
            LastModified = file.LastModified,
            OriginalName = file.OriginalName,
            Size = file.Size
        };
}
