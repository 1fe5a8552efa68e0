/*
 * Transition action for service requests. It binds EntityTransitAction to the SR mobile,
 * attribute, update and machine transition types, and adds no members of its own.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 6ec28e5c940507ac413040c05d746b33

namespace LordaLin.Imms.Client;
public class SRTransit : EntityTransitAction<SR_MDTO, SRAttributeString_DTO, SRAttributeLong_DTO, SRAttributeDouble_DTO, SRAttributeChoice_DTO, SRAttributeDatetime_DTO, SRAttributeFile_DTO, SRUpdate_MDTO, SRMachineTransition_DTO>
{
}
