/*
 * Saves a budget location's id and the path string of its nested location and rebuilds a
 * ServiceBudgetLocation from them.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateServiceBudgetLocationAutoSave
{
    public long? LocationId { get; set; }

    public string? LocationPath { get; set; }

    private CaseCreateServiceBudgetLocationAutoSave()
    {
    }

    public CaseCreateServiceBudgetLocationAutoSave(ServiceBudgetLocation location)
    {
        ArgumentNullException.ThrowIfNull(location);

        LocationId = location.LocationId;
        // Null when either the nested Location or its MaterializedPath is missing.
        LocationPath = location.Location?.MaterializedPath?.Path;
    }

    /// <summary>
    /// The nested Location is rebuilt only when a path was stored. It carries just an Id and the
    /// path, and the Id falls back to 0 when LocationId is null.
    /// </summary>
    public ServiceBudgetLocation ToServiceBudgetLocation()
    {
        return new ServiceBudgetLocation
        {
            LocationId = LocationId,
            Location = LocationPath == null
                ? null
                : new Location
                {
                    Id = LocationId ?? 0,

                    MaterializedPath = new MaterializedPath
                    {
                        Path = LocationPath
                    }
                }
        };
    }
}
