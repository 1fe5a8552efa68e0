using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DataLoadFilter (parameter form).
    /// </summary>
    public class DataLoadFilter_PDTO
    {
    }
}
