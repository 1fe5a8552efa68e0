using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceUpdate (parameter form).
    /// </summary>
    public class DeviceUpdate_PIDTO
    {
    }
}
