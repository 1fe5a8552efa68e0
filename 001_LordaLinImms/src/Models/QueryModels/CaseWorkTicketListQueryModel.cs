/*
 * Query row whose ToWorkTicket copies the loaded State, Category, Priority and Sr onto Wt.
 */
namespace LordaLin.Imms.Models.QueryModels;

public sealed class CaseWorkTicketListQueryModel
{
    public WT Wt { get; set; }
    public WTState State { get; set; }
    public SRCategory Category { get; set; }
    public Priority Priority { get; set; }
    public SR Sr { get; set; }

    /// <summary>
    /// Changes and returns the same Wt object; a null Wt throws.
    /// </summary>
    public WT ToWorkTicket()
    {
        var result = Wt;
        result.State = State;
        result.Category = Category;
        result.Priority = Priority;
        result.Sr = Sr;
        return result;
    }
}
