/*
 * Copies four device validation flags between the instance-setting DTO and the DeviceSetting
 * entity. The flags cover validation on create, on edit, on state change and on contract add. Each
 * method writes into the supplied output and returns it.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceSettingMapper
{
    internal static Entities.DeviceSetting Map(Client.InstanceSettingDeviceSetting_MDTO input, Entities.DeviceSetting output, IMapper mapper)
    {
        // Each flag is copied one to one. A new flag needs the same line in both methods, or it
        // will silently stay at its default in one direction.
        output.EnforceEavValidationOnContractAdd = input.EnforceEavValidationOnContractAdd;
        output.EnforceEavValidationOnCreate = input.EnforceEavValidationOnCreate;
        output.EnforceEavValidationOnEdit = input.EnforceEavValidationOnEdit;
        output.EnforceEavValidationOnStateChange = input.EnforceEavValidationOnStateChange;
        return output;
    }

    internal static Client.InstanceSettingDeviceSetting_MDTO Map(Entities.DeviceSetting input, Client.InstanceSettingDeviceSetting_MDTO output, IMapper mapper)
    {
        output.EnforceEavValidationOnContractAdd = input.EnforceEavValidationOnContractAdd;
        output.EnforceEavValidationOnCreate = input.EnforceEavValidationOnCreate;
        output.EnforceEavValidationOnEdit = input.EnforceEavValidationOnEdit;
        output.EnforceEavValidationOnStateChange = input.EnforceEavValidationOnStateChange;
        return output;
    }
}
