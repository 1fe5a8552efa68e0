using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceList (parameter form).
    /// </summary>
    public class DeviceList_PDTO
    {
    }
}
