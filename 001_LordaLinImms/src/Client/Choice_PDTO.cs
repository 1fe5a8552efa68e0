using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Choice (parameter form).
    /// </summary>
    public class Choice_PDTO
    {
    }
}
