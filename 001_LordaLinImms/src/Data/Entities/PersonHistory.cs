/*
 * Person record type with no members of its own. Configure applies only PersonBase's shared
 * mapping, including the discriminator and the owned Address.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PersonHistory : PersonBase, IEntityTypeConfiguration<PersonHistory> {

   public void Configure(EntityTypeBuilder<PersonHistory> entity) {
      Configure<PersonHistory>(entity);
   }
}
