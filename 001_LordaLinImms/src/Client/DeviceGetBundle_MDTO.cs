using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceGetBundle (list/mobile form).
    /// </summary>
    public class DeviceGetBundle_MDTO : EntityWithId_DTO
    {
    }
}
