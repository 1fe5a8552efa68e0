using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of FileMetaData (parameter form).
    /// </summary>
    public class FileMetaData_PDTO
    {
    }
}
