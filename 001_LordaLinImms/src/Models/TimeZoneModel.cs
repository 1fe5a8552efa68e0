/*
 * Builds labels naming either the device's time zone or a contract's calendar time zone, with that
 * zone's standard UTC offset. GetModels returns the local entry followed by the contract entry. It
 * returns an empty list when the zone id is blank or cannot be resolved. GetDisplayName returns a
 * single label and falls back to the local label when resolution fails.
 */
using System.Text;
using LordaLin.Imms.Data.Entities;
using TimeZoneConverter;

namespace LordaLin.Imms.Models;

public sealed class TimeZoneModel
{
	private readonly TimeZoneInfo m_TimeZoneInfo;

	public string DisplayName { get; }

	public bool IsLocalTimeZone
	{
		get => TimeZoneInfo.Local.Equals(m_TimeZoneInfo);
	}

	private TimeZoneModel(TimeZoneInfo timeZoneInfo, string name)
	{
		m_TimeZoneInfo = timeZoneInfo;
		DisplayName = GetDisplayName(name);
	}
	public static List<TimeZoneModel> GetModels(Contract contract)
	{
		if (contract is null)
			throw new ArgumentNullException(nameof(contract));

		var timeZone = contract.Calendar?.TimeZoneId;
		if (string.IsNullOrWhiteSpace(timeZone))
			return [];
		
		try
		{
			var contractTimeZone = TZConvert.GetTimeZoneInfo(timeZone);

			return [
				new TimeZoneModel(TimeZoneInfo.Local, TimeZoneInfo.Local.DisplayName),
				new TimeZoneModel(contractTimeZone, contract.Name)
			];
		}
		catch
		{
			return [];
		}
	}
	public static string GetDisplayName(Contract contract, bool isLocalTimeZone)
	{
		if (contract is null)
			throw new ArgumentNullException(nameof(contract));

		if (isLocalTimeZone)
			return new TimeZoneModel(TimeZoneInfo.Local, TimeZoneInfo.Local.DisplayName).DisplayName;

		// This check runs only after the local case has returned, so a local label never needs a
		// calendar, while a blank contract zone here throws.
		if (string.IsNullOrWhiteSpace(contract.Calendar?.TimeZoneId))
			throw new InvalidOperationException("Contract.Calendar.TimeZoneId");

		try
		{
			var contractTimeZone = TZConvert.GetTimeZoneInfo(contract.Calendar!.TimeZoneId);
			return new TimeZoneModel(contractTimeZone, contract.Name).DisplayName; 
		}
		catch
		{
			return new TimeZoneModel(TimeZoneInfo.Local, TimeZoneInfo.Local.DisplayName).DisplayName;
		}
	}

	private string GetDisplayName(string name)
	{
		// When the zone compares equal to the device's local zone, the passed name is replaced by
		// a fixed word, so a matching contract zone reads like the local entry.
		var displayName = IsLocalTimeZone ? "My" : name;
		var offset = m_TimeZoneInfo.BaseUtcOffset;
		StringBuilder stringBuilder = new StringBuilder();
		// BaseUtcOffset ignores daylight saving. For example, -3:30 gives Hours -3 and Minutes
		// -30, which produce "-03" then "30", or (UTC-0330). An offset of +5:45 gives (UTC+0545).
		if (offset.Hours >= 10) { stringBuilder.Append($"+{offset.Hours}"); }
		else if (offset.Hours >= 0) { stringBuilder.Append($"+0{offset.Hours}"); }
		else if (offset.Hours <= -10) { stringBuilder.Append($"{offset.Hours}"); }
		else { stringBuilder.Append($"-0{-offset.Hours}"); }
		var minutes = Math.Abs(offset.Minutes);
		stringBuilder.Append(minutes < 10 ? $"0{minutes}" : $"{minutes}");

		return $"{AppResources.In} {displayName} {AppResources.TimeZone} (UTC{stringBuilder})";
	}
}
