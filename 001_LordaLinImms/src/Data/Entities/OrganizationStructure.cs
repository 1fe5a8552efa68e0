/*
 * Owned value, marked with [Owned], that EF Core maps inside its owner's entity rather than as an
 * entity with its own key. It holds company, division and number text, plus a Defined flag.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class OrganizationStructure : DataComponent {

   /// <summary>
   /// Starts as true. Defined reads and writes this field, and BackingField points EF Core at it
   /// because the names differ.
   /// </summary>
   private bool hasStructure = true;

   [Required]
   [DataComponentDefined]
   [BackingField(nameof(hasStructure))]
   public bool Defined {
      get => hasStructure;
      set => SetProperty(ref hasStructure, value);
   }
   
   private string company;
   public string Company {
      get => company;
      set => SetProperty(ref company, value);
   }
   
   private string division;
   public string Division {
      get => division;
      set => SetProperty(ref division, value);
   }
   
   private string number;
   public string Number {
      get => number;
      set => SetProperty(ref number, value);
   }
   
}
