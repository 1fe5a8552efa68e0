/*
 * Maps an entity that links a user to a WT row, with its own Configure. CompositeKey combines both
 * ids and stays null until each has an id above zero. IncludeCompositeKey loads both navigations
 * so the key can be computed. The unique WtId–UserId index blocks assigning one user twice.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTAssignee : Assignee, IHasUUID, IHasCompositeKey, IEntityTypeConfiguration<WTAssignee>
{
    [MaxLength(36)]
    public string Uuid { get; set => SetProperty(ref field, value); }

    public long? WtId { get; set; }
    public WT Wt { get; set => SetProperty(ref field, value); }


    [NotMapped]
    public object CompositeKey => Wt?.Id > 0 && User?.Id > 0 ? UniqueKey.CompositeOf(UniqueKey.Of(Wt), UniqueKey.Of(User)) : null;

    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<WTAssignee>().Include(it => it.Wt).Include(it => it.User);


    public void Configure(EntityTypeBuilder<WTAssignee> entity)
    {
        Configure<WTAssignee>(entity);

        // Pairs with WT.Assigned; deleting the WT row deletes its assignees.
        entity.HasOne(p => p.Wt)
            .WithMany(p => p.Assigned)
            .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.WtId, p.UserId }).IsUnique();
    }
}
