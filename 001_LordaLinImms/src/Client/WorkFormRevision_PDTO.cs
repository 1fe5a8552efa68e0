using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WorkFormRevision (parameter form).
    /// </summary>
    public class WorkFormRevision_PDTO
    {
    }
}
