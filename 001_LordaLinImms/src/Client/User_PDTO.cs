using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of User (parameter form).
    /// </summary>
    public class User_PDTO
    {
    }
}
