using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of AssetType (parameter form).
    /// </summary>
    public class AssetType_PIDTO
    {
    }
}
