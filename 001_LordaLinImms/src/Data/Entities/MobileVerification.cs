/*
 * A mobile contact verification that adds no members; Configure applies only the base
 * ContactVerification mapping, so it exists as its own mapped entity type.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class MobileVerification: ContactVerification, IEntityTypeConfiguration<MobileVerification>
{
    public void Configure(EntityTypeBuilder<MobileVerification> entity)
    {
        base.Configure(entity);
    }
}
