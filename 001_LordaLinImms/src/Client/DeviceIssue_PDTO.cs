using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceIssue (parameter form).
    /// </summary>
    public class DeviceIssue_PDTO
    {
    }
}
