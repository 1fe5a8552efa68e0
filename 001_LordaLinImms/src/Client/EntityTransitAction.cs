/*
 * Extends EntityUpdateAction with an entityTransition of type ET, a MachineTransition_DTO subtype,
 * so one action carries the update, its attribute values and the transition together.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

/// <summary>
/// ET is the only parameter this class adds; the rest pass straight through to EntityUpdateAction.
/// </summary>
public abstract class EntityTransitAction<E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV, EU, ET> : EntityUpdateAction<E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV, EU>
    where E : IModelId
    where STRING_EAV : EavString_DTO
    where LONG_EAV : EavLong_DTO
    where DOUBLE_EAV : EavDouble_DTO
    where CHOICE_EAV : EavChoiceValue_DTO
    where DATETIME_EAV : EavDatetime_DTO
    where FILE_EAV : EavFile_DTO
    where EU : EntityUpdate_DTO
    where ET : MachineTransition_DTO
{
    [JsonPropertyName("entityTransition")]
    public virtual ET? EntityTransition { get; set; }
}
