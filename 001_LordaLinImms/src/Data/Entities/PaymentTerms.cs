/*
 * Named payment-terms record whose only column of its own is Name. Configure applies just the
 * shared base mapping and adds no indexes or relationships.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PaymentTerms : EntityWithId, INamed, IEntityTypeConfiguration<PaymentTerms> {

   private string name;
   public string Name {
      get => name;
      set => SetProperty(ref name, value);
   }
   
   public void Configure(EntityTypeBuilder<PaymentTerms> entity) {
      Configure<PaymentTerms>(entity);
   }
}
