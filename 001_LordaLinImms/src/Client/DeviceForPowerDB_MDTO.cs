using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceForPowerDB (list/mobile form).
    /// </summary>
    public class DeviceForPowerDB_MDTO : Device_DTO
    {
        // Set in the constructor, after Device_DTO's constructor has set its own class code.
        public DeviceForPowerDB_MDTO()
        {
            ClassCode = "3c862f6b07f8140a51ffa753e0c0b213";
        }
    }
}
