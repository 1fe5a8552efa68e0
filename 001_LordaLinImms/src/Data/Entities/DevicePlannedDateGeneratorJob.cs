/*
 * Persists a JobState subclass that carries the devices a job works on as one string of ids.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DevicePlannedDateGeneratorJob : JobState, IEntityTypeConfiguration<DevicePlannedDateGeneratorJob>
{
    private string? _deviceIds;

    /// <summary>
    /// 10 * 1024 * 1024 allows up to 10,485,760 characters, so a large list of ids fits in one
    /// column.
    /// </summary>
    [MaxLength(10 * 1024 * 1024)]
    public string? DeviceIds { get => _deviceIds; set { this.SetProperty(ref _deviceIds, value, nameof(DeviceIds)); } }

    public void Configure(EntityTypeBuilder<DevicePlannedDateGeneratorJob> entity)
    {
        Configure<DevicePlannedDateGeneratorJob>(entity);
    }
}
