/*
 * Abstract base for person records. It carries names, a description, contact info, an address, an
 * address geolocation and time-zone settings. Every setter passes its property name to SetProperty
 * explicitly. Derived types call the protected Configure<T> from their own Configure so the base
 * entity mapping, a string discriminator column and the owned Address are applied to their
 * builder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public abstract class PersonBase : EntityWithId, IDescribed {

   private Address address;
   public Address Address {
      get => address;
      set => SetProperty(ref address, value, nameof(Address));
   }

   private Geolocation addressGeolocation;
   public Geolocation AddressGeolocation {
      get => addressGeolocation;
      set => SetProperty(ref addressGeolocation, value, nameof(AddressGeolocation));
   }

   private ContactInfo contactInfo;
   public ContactInfo ContactInfo {
      get => contactInfo;
      set => SetProperty(ref contactInfo, value, nameof(ContactInfo));
   }

   private string description;
   [MaxLength(8000)]
   public string Description {
      get => description;
      set => SetProperty(ref description, value, nameof(Description));
   }

   private string firstName;
   public string FirstName {
      get => firstName;
      set => SetProperty(ref firstName, value, nameof(FirstName));
   }

   private string fullName;
   public string FullName {
      get => fullName;
      set => SetProperty(ref fullName, value, nameof(FullName));
   }

   private string fullNameOnly;
   public string FullNameOnly {
      get => fullNameOnly;
      set => SetProperty(ref fullNameOnly, value, nameof(FullNameOnly));
   }

   private string lastName;
   public string LastName {
      get => lastName;
      set => SetProperty(ref lastName, value, nameof(LastName));
   }

   /// <summary>
   /// Computed on each read and not stored. With FirstName "Ada" and LastName "Lovelace" it gives
   /// "A Lovelace". If FirstName is null or empty, it returns LastName unchanged, which may itself
   /// be null.
   /// </summary>
   public string ShortName => !string.IsNullOrEmpty(FirstName) ? $"{FirstName[0]} {LastName}" : LastName;

   private string middleName;
   public string MiddleName {
      get => middleName;
      set => SetProperty(ref middleName, value, nameof(MiddleName));
   }

   private string personType;
   public string PersonType {
      get => personType;
      set => SetProperty(ref personType, value, nameof(PersonType));
   }

   private string salutation;
   public string Salutation {
      get => salutation;
      set => SetProperty(ref salutation, value, nameof(Salutation));
   }

   private string suffix;
   public string Suffix {
      get => suffix;
      set => SetProperty(ref suffix, value, nameof(Suffix));
   }

   private string timeZone;
   public string TimeZone {
      get => timeZone;
      set => SetProperty(ref timeZone, value, nameof(TimeZone));
   }

   private bool useEntityTimeZone;
   public bool UseEntityTimeZone {
      get => useEntityTimeZone;
      set => SetProperty(ref useEntityTimeZone, value, nameof(UseEntityTimeZone));
   }

   /// <summary>
   /// Generic over the derived type so that one method configures each subclass's builder. The
   /// order matters: the base mapping runs first, then the discriminator, then the owned address.
   /// </summary>
   protected void Configure<T>(EntityTypeBuilder<T> entity) where T : PersonBase {

      base.Configure<T>(entity);

      // The column named by DiscriminatorColumn holds a string telling the person types apart. The
      // index helps queries that filter on it.
      entity.HasDiscriminator<String>(DiscriminatorColumn);
      entity.HasIndex(DiscriminatorColumn);

      // Maps Address as owned by this entity, and Address.Configure applies its own settings to
      // the owned builder.
      Address.Configure(entity.OwnsOne(p => p.Address));
   }
}
