/*
 * Builds one quick filter for every EAV attribute that has a data type, with the ids of the
 * action's devices that hold a value for it. Attributes are grouped by data type, and each group
 * costs one value query through GetDevicesByAttribute. The device ids found for each attribute are
 * attached to its filter model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using static LordaLin.Imms.Models.DrawingModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
    public class GetDrawingQuickFiltersAction : DeviceListAction, IDataAction<ICollection<QuickFilterModel>>
    {
        private const string TypeName = "GetDrawingQuickFiltersAction";
        private readonly ILogger logger = Logging.GetLogger<GetDrawingQuickFiltersAction>();

        public async Task<ICollection<QuickFilterModel>> Execute(DataContext dc, CancellationToken ct = default)
        {
            var filters = new List<QuickFilterModel>();

            // Only attributes with a data type are loaded; those with no data type never become
            // filters.
            var attributes = await dc.EavAttributes
                .Where(it => it.Datatype != null)
                .ToListAsync(ct);

            // GroupBy never yields an empty group, so attributeIds[0] in GetDevicesByAttribute
            // always exists.
            var clusters = attributes.GroupBy(it => it.Datatype);

            foreach (var cluster in clusters)
            {
                var group = "Attributes";
                if (cluster.Key == EavDatatype.Datetime)
                {
                    group = "Dates";
                }
                else if (cluster.Key == EavDatatype.Location)
                {
                    group = "Locations";
                }
                else if (cluster.Key == EavDatatype.ServiceTask)
                {
                    group = "Service Tasks";
                }

                long[] attributeIds = cluster.Select(it => it.Id).ToArray();

                // One lookup covers the whole group, so the number of value queries depends on the
                // count of data types, not of attributes.
                var devicesById = await GetDevicesByAttribute(dc, attributeIds, ct);
                foreach (var attribute in cluster)
                {
                    var model = new QuickFilterModel(attribute)
                    {
                        DeviceIds = devicesById.GetValueOrDefault(attribute.Id, []),
                    };

                    filters.Add(model);
                }
            }

            return filters;
        }

        /// <summary>
        /// Maps each of the given attributes, which share one data type, to the ids of the
        /// action's devices that hold a value for it.
        /// </summary>
        private async Task<Dictionary<long, List<long>>> GetDevicesByAttribute(DataContext dc, long[] attributeIds, CancellationToken ct)
        {
            // The first id's attribute picks the value table, which holds for every id because
            // they share one data type; FirstAsync throws if that row is gone.
            var attribute = await dc.Set<EavAttribute>().FirstAsync(it => it.Id == attributeIds[0], ct);
            var values = GetDeviceAttributeQueryableFromDatatype(dc, attribute);
            // When no value table is found for the data type, every attribute in the group ends up
            // with no devices.
            if (values is null)
            {
                return [];
            }

            // Distinct lists each device once per attribute: device 7 with two values for
            // attribute 3 gives [7], not [7, 7].
            var rows = await values
                .Where(it => it.AttributeId.HasValue &&
                             attributeIds.Contains(it.AttributeId.Value) &&
                             it.DeviceId.HasValue &&
                             DeviceIds.Contains(it.DeviceId.Value) &&
                             it.Value != null)
                .Select(it => new { AttributeId = it.AttributeId!.Value, DeviceId = it.DeviceId!.Value })
                .Distinct()
                .ToListAsync(ct);

            return rows.GroupBy(it => it.AttributeId)
                .ToDictionary(group => group.Key, group => group.Select(it => it.DeviceId).ToList());
        }
    }
}
