/*
 * Holds three lookups keyed by device id: a set of machine transitions, a list of device states,
 * and one string per device.
 */
using System.Collections.Generic;

using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Queries;

internal sealed record CaseUpdateDeviceMetadata
(
	IReadOnlyDictionary<long, IReadOnlySet<DeviceMachineTransition>> TransitionsByDeviceId,
	IReadOnlyDictionary<long, IReadOnlyList<DeviceState>> ResolveBeforeStatesByDeviceId,
	IReadOnlyDictionary<long, string>				OpenCasesAndTasksByDeviceId
)
{
	/// <summary>
	/// One shared static instance whose three dictionaries start empty and are exposed only through
	/// read-only interfaces.
	/// </summary>
	public static readonly CaseUpdateDeviceMetadata Empty
		= new
		(
			new Dictionary<long, IReadOnlySet<DeviceMachineTransition>>(),
			new Dictionary<long, IReadOnlyList<DeviceState>>(),
			new Dictionary<long, string>()
		);
}
