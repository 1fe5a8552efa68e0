/*
 * Routes the DTOs that EavActionBuilder.Build makes from custom field values onto an
 * EntityEavEditAction. Values to send go in the list of their concrete DTO type and deleted ones
 * in DeletedFileValues or DeletedValues. Each list is created on first use, so a kind that
 * produced nothing keeps a null list.
 */
using System;
using System.Collections.Generic;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Client.Utilities;

/// <summary>
/// Puts the custom field values of an edit in the action's typed value lists.
/// </summary>
public abstract class EntityEavEditActionBuilder<TAction, E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV>
    : EavActionBuilder<TAction, E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV>
    where TAction : EntityEavEditAction<E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV>
    where E : EntityWithId_DTO, new()
    where STRING_EAV : EavString_DTO, new()
    where LONG_EAV : EavLong_DTO, new()
    where DOUBLE_EAV : EavDouble_DTO, new()
    where CHOICE_EAV : EavChoiceValue_DTO, new()
    where DATETIME_EAV : EavDatetime_DTO, new()
    where FILE_EAV : EavFile_DTO, new()
{
    /// <summary>
    /// The action is held by the base class; Build fills and returns this same instance.
    /// </summary>
    protected EntityEavEditActionBuilder(TAction action) : base(action)
    {
    }

    /// <summary>
    /// An edit sends only the values that changed.
    /// </summary>
    protected override bool IsSent(CustomFieldValue value) => value.HasCurrentValue() && value.IsDirty();

    /// <summary>
    /// Reached through the base's three-argument AddValue; the match is on the DTO's runtime type,
    /// which ToDto picked from the datatype, so Boolean and Long values both arrive as LONG_EAV and
    /// land in LongValues.
    /// </summary>
    protected override void AddValue(EavValue_DTO value, EavDatatype type)
    {
        switch (value)
        {
            case STRING_EAV it:
                (Action.StringValues ??= new List<STRING_EAV>()).Add(it);
                break;
            case LONG_EAV it:
                (Action.LongValues ??= new List<LONG_EAV>()).Add(it);
                break;
            case DOUBLE_EAV it:
                (Action.DoubleValues ??= new List<DOUBLE_EAV>()).Add(it);
                break;
            case CHOICE_EAV it:
                (Action.ChoiceValues ??= new List<CHOICE_EAV>()).Add(it);
                break;
            case DATETIME_EAV it:
                (Action.DatetimeValues ??= new List<DATETIME_EAV>()).Add(it);
                break;
            case FILE_EAV it:
                (Action.FileValues ??= new List<FILE_EAV>()).Add(it);
                break;
            default:
                // Only a DTO of none of the six generic types gets here; the message names the
                // datatype, not the DTO type.
                throw new ArgumentOutOfRangeException(type.ToString());
        }
    }

    /// <summary>
    /// A deleted file goes in its own typed list, so the server gets its file fields too.
    /// </summary>
    protected override void AddDeletedValue(EavValue_DTO value)
    {
        // ToDto with deleted set gives non-file values a null Value, so for them only id, uuid and
        // attribute matter and they share one untyped list.
        if (value is FILE_EAV file)
        {
            (Action.DeletedFileValues ??= new List<FILE_EAV>()).Add(file);
        }
        else
        {
            (Action.DeletedValues ??= new List<EavValue_DTO>()).Add(value);
        }
    }
}
