using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a Invoice_M
/// </summary>
public class Invoice_MDTO : Invoice_DTO
{
    #region Data Properties
    /// <summary>
    /// AllUpdates property
    /// </summary>
    [JsonPropertyName("allUpdates")]
    public ICollection<InvoiceUpdate_DTO>? AllUpdates { get; set; }
    #endregion Data Properties
}
