/*
 * Concrete person type built on PersonBase. It adds ContactVerifications and SrSubscriptionMobiles
 * collections, each paired with a Person navigation on the child. Configure applies only
 * PersonBase's shared mapping, which includes the string discriminator and the owned Address.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class Person : PersonBase, IEntityTypeConfiguration<Person> {

   private ICollection<ContactVerification> contactVerifications;
   /// <summary>
   /// nameof ties the inverse to ContactVerification.Person at compile time, so renaming that
   /// navigation updates this pairing or fails to build.
   /// </summary>
   [InverseProperty(nameof(ContactVerification.Person))]
   public ICollection<ContactVerification> ContactVerifications {
      get => contactVerifications;
      set => SetProperty(ref contactVerifications, value);
   }

   private ICollection<SRSubscriptionMobile> srSubscriptionMobiles;
   [InverseProperty(nameof(SRSubscriptionMobile.Person))]
   public ICollection<SRSubscriptionMobile> SrSubscriptionMobiles {
      get => srSubscriptionMobiles;
      set => SetProperty(ref srSubscriptionMobiles, value);
   }

   public void Configure(EntityTypeBuilder<Person> entity) {
      Configure<Person>(entity);
   }
}
