using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLite.
    /// </summary>
    public class DeviceLite_VDTO
    {
    }
}
