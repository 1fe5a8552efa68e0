/*
 * Stores the payload bytes and their type for one server update job, as the dependent end of the
 * one-to-one link that ServerUpdateJob configures.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public sealed class ServerUpdatePayload : DataEntity, IEntityTypeConfiguration<ServerUpdatePayload>
    {
        [Required]
        public long JobId { get; set; }
        private ServerUpdateJob? _job;
        public ServerUpdateJob? Job { get => _job; set => SetProperty(ref _job, value); }
        private string? _type;
        [Required]
        public string? Type { get => _type; set => SetProperty(ref _type, value); }
        
        private byte[] _data;
        [Required]
        public byte[] Data { get => _data; set => SetProperty(ref _data, value); }
        /// <summary>
        /// Neither stored in the database nor written by System.Text.Json. Nothing here derives it
        /// from Data, so it holds whatever the caller sets.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public int DataLength { get; set; }

        public void Configure(EntityTypeBuilder<ServerUpdatePayload> entity) => Configure<ServerUpdatePayload>(entity);
    }
}
