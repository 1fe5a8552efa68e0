/*
 * Plain data holders for showing one moment in both the device's and a contract's time zones.
 * TimeZoneOffsetModel formats each date as month/day/two-digit year with 12-hour clock time.
 */
namespace LordaLin.Imms.Models;

public class TimeZoneOffsetDisplayModel
{
	public DateTime Date { get; set; }
	public string TimeZoneId { get; set; }
	public string AccessibilityIdentifier { get; set; }
}

public class TimeZoneOffsetModel
{
	public DateTime Date { get; set; }
	public DateTime ContractDate { get; set; }
	public string ContractTimeZone { get; set; }
	public string LocalEntityTime => ContractDate.ToString("MM/dd/yy hh:mm tt");
	public string YourTime => Date.ToString("MM/dd/yy hh:mm tt");
	public string Description => AppResources.YourDeviceDifferentTimeZone + " " + ContractTimeZone;
}
