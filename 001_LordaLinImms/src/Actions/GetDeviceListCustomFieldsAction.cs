using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions
{
	/// <summary>
	/// Gets the list of custom fields (query string variable names)
	/// that are eligible to be set in devices lists.
	/// </summary>
	/// <remarks>
	/// In the device list, the device-rows must contain custom-fields.
	/// </remarks>
	public class GetDeviceListCustomFieldsAction : DeviceListAction, IDataAction<List<DeviceCustomFieldModel>>
	{
		private const string TypeName = nameof(GetDeviceListCustomFieldsAction);
		private readonly ILogger logger = Imms.Diagnostics.Logging.GetLogger<GetDeviceListCustomFieldsAction>();

		public async Task<List<DeviceCustomFieldModel>> Execute(DataContext dc, CancellationToken ct = default)
		{
			ArgumentNullException.ThrowIfNull(dc, nameof(dc));

			long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

			this.logger.LogInformation("Executing {TypeName} ...", TypeName);

			// The join drops devices with no matching device type, so such devices add no fields.
			// Distinct keeps the type-id set small for the next Contains.
			var deviceTypeIds = await dc.Set<Device>()
				.Join(
					dc.Set<DeviceType>(),
					device => device.TypeId,
					deviceType => deviceType.Id, (device, deviceType) =>
						new { DeviceId = device.Id, DeviceTypeId = deviceType.Id })
				.Where(it => DeviceIds.Contains(it.DeviceId))
				.Select(it => it.DeviceTypeId)
				.Distinct()
				.ToHashSetAsync(ct).ConfigureAwait(false);

			// File attributes and attributes with a blank name are left out, so only fields that
			// can be shown as text columns remain.
			var result = await dc.Set<DeviceTypeAttribute>()
				.Where(it => it.DeviceTypeId.HasValue &&
					deviceTypeIds.Contains(it.DeviceTypeId.Value) &&
					it.Attribute != null &&
					!string.IsNullOrWhiteSpace(it.Attribute.Name) &&
					it.Attribute.Datatype != EavDatatype.File)
				.Select(it => new DeviceCustomFieldModel { Id = it.Attribute!.Id, AttributeName = it.Attribute.Name })
				.Distinct() // Shouldn't happen, but this is very cheap if it doesn't happen, and is expensive if it does happen (the resulting list of items may not be distinct).
				.OrderBy(it => it.AttributeName)
				.ToListAsync(ct).ConfigureAwait(false);

			this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

			return result;
		}
	}
}
