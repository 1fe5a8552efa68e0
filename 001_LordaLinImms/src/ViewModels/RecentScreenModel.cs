/*
 * One section of the recent-screens list: a header for the visit day, and the day's screens copied
 * out of the grouping into a list.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.ViewModels;

public class RecentScreenModel
{
	public string Header { get; }
	public List<BaseScreenParameter> Screens { get; }

	public RecentScreenModel(IGrouping<DateTime, BaseScreenParameter> groupedScreens)
	{
		Header = GetHeaderForDate(groupedScreens.Key);
		Screens = groupedScreens.Select(it => it).ToList();
	}

	private static string GetHeaderForDate(DateTime dateTime)
	{
		// The current date reads as Today and the day before as Yesterday. Any other date uses the
		// short date string of the current culture.
		return dateTime switch
		{
			var date when date == DateTime.Now.Date => AppResources.Today,
			var date when date == DateTime.Now.AddDays(-1).Date => AppResources.Yesterday,
			_ => dateTime.ToShortDateString()
		};
	}
}
