/*
 * Groups the models for each home-screen section: daily report, cases, work tickets, in-progress
 * device tasks, LOTO permits and work packages. None has a default, so any section left unset is
 * null.
 */
namespace LordaLin.Imms.Models;

public sealed class HomeScreenModel
{
    public MyDailyReportModel MyDailyReportModel
    {
        get;
        init;
    }

    public MyCasesModel MyCasesModel
    {
        get;
        init;
    }

    public MyWorkTicketsModel MyWorkTicketsModel
    {
        get;
        init;
    }

    public List<MyInProgressDeviceTaskModel> InProgressDeviceTaskModel
    {
        get;
        init;
    }

    public HomeScreenLotoPermitsModel LotoPermitsModel
    {
        get;
        init;
    }

    public HomeScreenWorkPackageModel WorkPackageModel
    {
        get;
        init;
    }
}
