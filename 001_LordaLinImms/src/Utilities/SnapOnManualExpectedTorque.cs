#nullable disable

using System.Globalization;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Normalised manual expected torque, holding a numeric value and a unit.
/// </summary>
/// <param name="Value">The manual expected torque numeric value.</param>
/// <param name="Unit">The manual expected torque unit.</param>
/// <param name="PushedAtUtc">The optional instant, in UTC, at which the expected torque was pushed.</param>
/// <param name="ExpectedPrefix">Optional mode label override.</param>
public sealed record SnapOnManualExpectedTorque(decimal Value, SnapOnTorqueUnit Unit, DateTimeOffset? PushedAtUtc = null, string ExpectedPrefix = null)
{
	/// <summary>
	/// Mode prefix used for the manual expected torque entry (e.g. <c>Manual 100.00 ft-lb</c>).
	/// </summary>
	public const string EntryPrefix = "Manual";

	/// <summary>
	/// Projects this normalised manual expected torque onto an <see cref="ExpectedTorqueEntry"/>.
	/// </summary>
	/// <returns>
	/// An <see cref="ExpectedTorqueEntry"/> carrying <see cref="EntryPrefix"/>, the decimal <see cref="Value"/>
	/// stringified with <see cref="CultureInfo.InvariantCulture"/>, and the display string of <see cref="Unit"/>.
	/// </returns>
	public ExpectedTorqueEntry ToExpectedTorqueEntry()
	{
		// Invariant culture keeps the decimal point as "." on every device locale, so 100.5 always
		// yields "100.5", never "100,5". The decimal keeps its stored scale, so 100.00m prints
		// "100.00" and 100m prints "100". PushedAtUtc and ExpectedPrefix are not carried into the
		// entry; the prefix is always EntryPrefix.
		return new ExpectedTorqueEntry(EntryPrefix, Value.ToString(CultureInfo.InvariantCulture), SnapOnTorqueUnitParser.ToDisplayString(Unit));
	}
}
