/*
 * Builds a display name for an asset from manufacturer, model and either tag or serial number,
 * joined with spaces. Example: manufacturer "X", model "Y", blank tag and serial "123" give "X Y
 * Serial# 123".
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using System.Text;

namespace LordaLin.Imms.Data.Utility;

public static class AssetNameGenerator
{
	public static string Generate(AssetEditModel model, bool allowEmpty)
	{
		var nameBuilder = new NameBuilder();
		if (model.Manufacturer is not null)
			nameBuilder.Add(model.Manufacturer);
		nameBuilder.Add(model.AssetModel);
		// A non-blank tag replaces the serial number, giving "Tag: T1", and the serial is left
		// out.
		if (string.IsNullOrWhiteSpace(model.Tag))
			nameBuilder.Add("Serial#", model.SerialNumber);
		else
			nameBuilder.Add("Tag:", model.Tag);
		// When nothing was added, allowEmpty true returns an empty string and false returns
		// "unidentified asset".
		if (!nameBuilder.IsEmpty || allowEmpty)
			return nameBuilder.ToString();
		return "unidentified asset";
	}

	private class NameBuilder
	{
		private readonly StringBuilder builder = new();
		private readonly string separator = " ";
		public bool IsEmpty => builder.Length == 0;

		public NameBuilder()
		{
		}

		public NameBuilder(string separator)
		{
			this.separator = separator;
		}

		/// <summary>
		/// Null parts are skipped, and the separator is written only between parts, so the name has
		/// no leading or trailing separator.
		/// </summary>
		public void Add(INamed named)
		{
			if (named is null)
				return;
			if (builder.Length > 0)
				_ = builder.Append(separator);
			_ = builder.Append(named.Name);
		}

		/// <summary>
		/// A blank value is skipped along with its label, so no bare label appears.
		/// </summary>
		public void Add(string name, string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return;
			if (builder.Length > 0)
				_ = builder.Append(separator);
			_ = builder.Append(name).Append(' ').Append(value);
		}

		public override string ToString()
		{
			return builder.ToString();
		}
	}
}
