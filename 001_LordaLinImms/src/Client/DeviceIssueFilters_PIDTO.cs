using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceIssueFilters (parameter form).
    /// </summary>
    public class DeviceIssueFilters_PIDTO
    {
    }
}
