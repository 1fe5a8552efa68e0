/*
 * Closes the generic entity transit action over WT_MDTO, the EAV value DTOs, WTUpdate_DTO and
 * WTMachineTransition_DTO.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTTransit : EntityTransitAction<WT_MDTO, EavString_DTO, EavLong_DTO, EavDouble_DTO, EavChoiceValue_DTO, EavDatetime_DTO, EavFile_DTO, WTUpdate_DTO, WTMachineTransition_DTO>
    {
    }

}
