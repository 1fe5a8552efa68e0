/*
 * Holds a contact person's name parts, title and contact info, plus the verifications recorded
 * against them. Every setter goes through SetProperty, and the mapping adds nothing beyond the
 * base configuration.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PointOfContact : EntityWithId, IEntityTypeConfiguration<PointOfContact>
{
	private ContactInfo contactInfo;
	public ContactInfo ContactInfo	{ get { return contactInfo;  } set { SetProperty(ref contactInfo, value);  } }

	private ICollection<ContactVerification> contactVerifications;
	/// <summary>
	/// Pairs this collection with the Poc navigation on ContactVerification, so EF Core maps both
	/// as one relationship instead of inferring it.
	/// </summary>
	[InverseProperty("Poc")]
	public ICollection<ContactVerification> ContactVerifications	{ get { return contactVerifications;  } set { SetProperty(ref contactVerifications, value);  } }

	private string firstName;
	public string FirstName	{ get { return firstName;  } set { SetProperty(ref firstName, value);  } }

	private string lastName;
	public string LastName	{ get { return lastName;  } set { SetProperty(ref lastName, value);  } }

	private string middleName;
	public string MiddleName	{ get { return middleName;  } set { SetProperty(ref middleName, value);  } }

	private string title;
	public string Title	{ get { return title;  } set { SetProperty(ref title, value);  } }

	public void Configure(EntityTypeBuilder<PointOfContact> entity)
	{
		Configure<PointOfContact>(entity);
	}
}
