/*
 * JSON data holding two ordered lists, one of cases and one of work tickets.
 */
using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProductionCellCaseWorkTicketData{[JsonPropertyName("cases")]public System.Collections.Generic.IList<SR_MDTO> Cases{get;set;}
[JsonPropertyName("workTickets")]
public System.Collections.Generic.IList<WT_MDTO> WorkTickets{get;set;}}}
