/*
 * An owned amount and currency kept in its owner's table. Configure stores the currency as its
 * enum name, and ToString formats the pair for display.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class Price : DataComponent
{
	private decimal? amount;
	[Required]
	public decimal? Amount	{ get { return amount;  } set { SetProperty(ref amount, value);  } }

	private InternationalCurrency? currency;
	public InternationalCurrency? Currency	{ get { return currency;  } set { SetProperty(ref currency, value);  } }

	public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Price> entity) where TEntity : class
	{
		entity.Property(p => p.Currency).HasConversion<string>();
	}

	/// <summary>
	/// Returns null if either part is missing, or for a zero amount when showZero is false.
	/// Otherwise it formats the amount using the currency's EnumMember value.
	/// </summary>
	public string ToString(bool showZero = true)
	{
		if (!Amount.HasValue || !Currency.HasValue)
			return null;
		if (Amount.Value == 0.0m && !showZero)
			return null;
		return Amount.Value.FormatCurrency(Currency.Value.GetEnumMemberAttributeValue());
	}
}
