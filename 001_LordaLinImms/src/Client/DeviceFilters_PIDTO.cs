using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceFilters (parameter form).
    /// </summary>
    public class DeviceFilters_PIDTO
    {
    }
}
