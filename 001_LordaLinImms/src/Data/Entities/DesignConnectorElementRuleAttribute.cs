/*
 * Holds a name, operand and value that EF Core stores inline in the owning rule, as the Owned
 * attribute and the owner's OwnsOne call show. The owner calls the static Configure with its owned
 * navigation builder, and Configure stores Operand as its enum name.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class DesignConnectorElementRuleAttribute : DataComponent, INamed
{
	private string? _name;
	private ElementRuleOperand? _operand;
	private string? _value;

	public string? Name
	{
		get { return this._name; }
		set { SetProperty(ref this._name, value); }
	}

	[Required]
	public ElementRuleOperand? Operand
	{
		get { return this._operand; }
		set { SetProperty(ref this._operand, value); }
	}

	public string? Value
	{
		get { return this._value; }
		set { SetProperty(ref this._value, value); }
	}

	public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, DesignConnectorElementRuleAttribute> entity)
				where TEntity : class
	{
		entity.Property(p => p.Operand).HasConversion<string>();
	}
}
