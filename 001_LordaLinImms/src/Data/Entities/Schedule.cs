/*
 * Owned recurrence description with start and end dates, an occurrence cap, a minute of day, a day
 * pattern and a raw byte pattern. The static Configure takes the owned navigation builder that an
 * owner gets for it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class Schedule : DataComponent
    {
        private string? _daysPattern = default;
        private DateTime? _endDate;
        private int? _maxOccurrences;
        private int? _minuteOfDay;
        private byte[]? _pattern;
        private RecurrenceType? _recurrenceType;
        private DateTime? _startDate;

        public string? DaysPattern { get => _daysPattern; set => SetProperty(ref _daysPattern, value); }
        public DateTime? EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }        
        public int? MaxOccurrences { get => _maxOccurrences; set =>SetProperty(ref _maxOccurrences, value); }
        public int? MinuteOfDay { get => _minuteOfDay; set => SetProperty(ref _minuteOfDay, value); }
        [MaxLength(64)]
        public byte[]? Pattern { get => _pattern; set => SetProperty(ref _pattern, value); }
        /// <summary>
        /// Required makes the column non-nullable even though the property type is nullable, so
        /// saving a schedule without a recurrence type is rejected.
        /// </summary>
        [Required]
        public RecurrenceType? RecurrenceType { get => _recurrenceType; set =>SetProperty(ref _recurrenceType, value); }
        public DateTime? StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
        /// <summary>
        /// Generic over the owner type, so any entity that owns a Schedule can reuse it. It stores
        /// RecurrenceType by its name rather than its number.
        /// </summary>
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Schedule> entity) where TEntity : class
        {
            entity.Property(p => p.RecurrenceType).HasConversion<string>();
        }
    }
}
