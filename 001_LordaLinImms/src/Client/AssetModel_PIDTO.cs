using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of AssetModel (parameter form).
    /// </summary>
    public class AssetModel_PIDTO
    {
    }
}
