using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Organization (parameter form).
    /// </summary>
    public class Organization_PIDTO
    {
    }
}
