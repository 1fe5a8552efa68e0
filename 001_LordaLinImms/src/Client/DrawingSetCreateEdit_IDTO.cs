using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DrawingSetCreateEdit (parameter form).
    /// </summary>
    public class DrawingSetCreateEdit_IDTO
    {
    }
}
