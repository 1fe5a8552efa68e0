using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Body of POST Device/{id} (edit); nothing sends it yet.
    /// </summary>
    public class DeviceEdit
    {
    }
}
