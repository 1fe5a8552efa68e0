/*
 * Maps a labor rate: an hourly price for one rate term, tied to a labor category and to service
 * terms. Configure stores RateTerm as text, owns HourlyRate through Price.Configure, cascades
 * deletes from both parents and keeps each term, category and service terms triple unique.
 * DefaultLaborRates builds three rates with reserved Ids at the top of the long range, and
 * IsDefault recognizes them by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class LaborRate : EntityWithId, IEntityTypeConfiguration<LaborRate>
{
    /// <summary>
    /// Reserved Ids count down from long.MaxValue, so DefaultId2 is MaxValue - 1 and DefaultId3 is
    /// MaxValue - 2.
    /// </summary>
    private const long DefaultId1 = long.MaxValue;
    private const long DefaultId2 = DefaultId1 - 1;
    private const long DefaultId3 = DefaultId1 - 2;

    /// <summary>
    /// Gets or sets the default hourly rate for labor.
    /// </summary>
    public Price? HourlyRate { get; set => SetProperty(ref field, value); }

    public long? LaborCategoryId { get; set; }

    public LaborCategory? LaborCategory { get; set => SetProperty(ref field, value); }

    public RateTerm? RateTerm { get; set => SetProperty(ref field, value); }

    public long? ServiceTermsId { get; set; }

    public ServiceTerms? ServiceTerms { get; set => SetProperty(ref field, value); }

    public void Configure(EntityTypeBuilder<LaborRate> entity)
    {
        Configure<LaborRate>(entity);

        entity.Property(p => p.RateTerm).HasConversion<string>();

        Price.Configure(entity.OwnsOne(p => p.HourlyRate));

        // How to handle LaborCategoryId reference to LaborCategory (FKs to labor categories table when deleted => Cascade)
        entity.HasOne(p => p.LaborCategory)
            .WithMany()
            .HasForeignKey(p => p.LaborCategoryId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a ServiceTerms row also deletes its rates, which it lists in LaborRates.
        entity.HasOne(p => p.ServiceTerms)
            .WithMany(p => p.LaborRates)
            .HasForeignKey(p => p.ServiceTermsId)
            .OnDelete(DeleteBehavior.Cascade);

        // For each rate term, we need a unique labor rate per service terms
        entity.HasIndex(p => new { p.RateTerm, p.LaborCategoryId, p.ServiceTermsId })
            .IsUnique();
    }

    public bool IsDefault => Id is DefaultId3 or DefaultId2 or DefaultId1;

    public static List<LaborRate> DefaultLaborRates()
    {
        // One category shared by all three rates, reusing DefaultId1 as its Id and an empty Name.
        var labor = new LaborCategory { Id = DefaultId1, Name = string.Empty };
        List<LaborRate> result = [
            new LaborRate { Id = DefaultId1, RateTerm = Client.RateTerm.Doubletime, LaborCategory = labor },
            new LaborRate { Id = DefaultId2, RateTerm = Client.RateTerm.Overtime, LaborCategory = labor },
            new LaborRate { Id = DefaultId3, RateTerm = Client.RateTerm.Regular, LaborCategory = labor }
        ];
        return result;
    }
}
